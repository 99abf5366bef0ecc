/*
 * Adds a nullable LONGTEXT transition_history column to audit_checks_v2, declared through AsCustom
 * with the raw MySQL type; existing rows get NULL, and Down drops the column with its contents.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260514181000)]
    public class AddTransitionHistoryToAuditChecksV2 : Migration
    {
        public override void Up()
        {
            Alter.Table("audit_checks_v2")
                .AddColumn("transition_history")
                .AsCustom("LONGTEXT")
                .Nullable();
        }

        public override void Down()
        {
            Delete.Column("transition_history")
                .FromTable("audit_checks_v2");
        }
    }
}
