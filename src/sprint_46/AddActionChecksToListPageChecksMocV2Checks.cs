/*
 * Adds two nullable longtext columns, action_checks and list_page_checks, to moc_v2_checks, and
 * drops both again on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260608134100)]
    public class AddActionChecksToListPageChecksMocV2Checks : Migration
    {
        public override void Up()
        {
            // AsCustom passes longtext to the database as written, and Nullable lets existing rows
            // keep NULL in both columns.
            Alter.Table("moc_v2_checks")
                .AddColumn("action_checks").AsCustom("longtext").Nullable()
                .AddColumn("list_page_checks").AsCustom("longtext").Nullable();
        }

        public override void Down()
        {
            Delete.Column("action_checks").FromTable("moc_v2_checks");
            Delete.Column("list_page_checks").FromTable("moc_v2_checks");
        }
    }
}
