/*
 * Adds a nullable level_of_approver column to incident_management_incident_approvers that accepts
 * only 'LevelOne' or 'LevelTwo'. Existing approver rows get NULL until set, and Down drops the
 * column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250808121500, TransactionBehavior.Default)]
    public class AddIncidentLevelOfApproverColumn : Migration
    {
        public override void Up()
        {
            Alter.Table("incident_management_incident_approvers")
             .AddColumn("level_of_approver").AsCustom("ENUM('LevelOne','LevelTwo')").Nullable();
        }

        public override void Down()
        {
            Delete.Column("level_of_approver")
                .FromTable("incident_management_incident_approvers");
        }
    }
}
