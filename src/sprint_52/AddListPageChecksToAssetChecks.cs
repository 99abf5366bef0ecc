/*
 * Adds a nullable LONGTEXT list_page_checks column to asset_checks using FluentMigrator's fluent
 * API; Down deletes the column along with its data.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_52
{
    [Migration(260729105400)]
    public class AddListPageChecksToAssetChecks : Migration
    {
        public override void Up()
        {
            // AsCustom passes the type text through unchanged, and existing rows get NULL.
            Alter.Table("asset_checks")
                .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();
        }

        public override void Down()
        {
            Delete.Column("list_page_checks").FromTable("asset_checks");
        }
    }
}
