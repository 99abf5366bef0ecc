/*
 * Adds a nullable short_code column of up to 20 characters to organisation_divisions, so existing
 * rows keep NULL; Down removes it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250624225601)]
    public class AddShortCodeDivisionTable : Migration
    {
        public override void Up()
        {
            Alter.Table("organisation_divisions")
                .AddColumn("short_code").AsString(20).Nullable();
        }

        public override void Down()
        {
            Delete.Column("short_code").FromTable("organisation_divisions");
        }
    }
}
