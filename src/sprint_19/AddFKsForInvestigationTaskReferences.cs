/*
 * Adds a foreign key from the task_id column of each of the three investigation action tables to
 * tasks.id, and Down drops the same three keys by name. FluentMigrator applies migrations in
 * ascending version order. This version is higher than those of the three table-creating
 * migrations, so the tables and their task_id columns exist before these keys are made.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19;

/// <summary>
/// This migration adds FK relationships to the task table to all three investigation detail table
/// </summary>
[Migration(250803191515)]
public class AddFKsForInvestigationTaskReferences : Migration
{
    public override void Up()
    {
        Create.ForeignKey("fk_preventive_actions_task")
            .FromTable("incident_management_investigation_preventive_actions")
            .ForeignColumn("task_id")
            .ToTable("tasks")
            .PrimaryColumn("id");

        Create.ForeignKey("fk_same_site_actions_task")
            .FromTable("incident_investigation_horizontal_same_site_actions")
            .ForeignColumn("task_id")
            .ToTable("tasks")
            .PrimaryColumn("id");

        Create.ForeignKey("fk_different_site_actions_task")
            .FromTable("incident_investigation_horizontal_different_site_actions")
            .ForeignColumn("task_id")
            .ToTable("tasks")
            .PrimaryColumn("id");
    }

    /// <summary>
    /// Key names must match those in Up, because Delete.ForeignKey finds each constraint by its
    /// name on the given table.
    /// </summary>
    public override void Down()
    {
        Delete.ForeignKey("fk_preventive_actions_task")
            .OnTable("incident_management_investigation_preventive_actions");

        Delete.ForeignKey("fk_same_site_actions_task")
            .OnTable("incident_investigation_horizontal_same_site_actions");

        Delete.ForeignKey("fk_different_site_actions_task")
            .OnTable("incident_investigation_horizontal_different_site_actions");
    }
}
