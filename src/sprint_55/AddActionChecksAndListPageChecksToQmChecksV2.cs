/*
 * Adds nullable longtext columns action_checks and list_page_checks to
 * quality_management_checks_v2 through FluentMigrator's fluent API, so existing rows hold NULL in
 * both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_55;

[Migration(260817100000)]
public class AddActionChecksAndListPageChecksToQmChecksV2 : Migration
{
    public override void Up()
    {
        Alter
            .Table("quality_management_checks_v2")
            .AddColumn("action_checks").AsCustom("longtext").Nullable()
            .AddColumn("list_page_checks").AsCustom("longtext").Nullable();
    }

    public override void Down()
    {
        // Rollback removes the two columns in separate Delete expressions.
        Delete
            .Column("action_checks")
            .FromTable("quality_management_checks_v2");

        Delete
            .Column("list_page_checks")
            .FromTable("quality_management_checks_v2");
    }
}
