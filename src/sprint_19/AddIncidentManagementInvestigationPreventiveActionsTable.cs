/*
 * Creates the preventive actions table for investigations, which holds a task reference, an
 * assignee and audit columns, then links created_by and modified_by to users.id. Down drops both
 * keys before the table. Its version is the lowest of the three action-table migrations, so it
 * runs first of them.
 */
using FluentMigrator;

#nullable disable

namespace IncidentReporter.Migrations.Migrations.sprint_19;

[Migration(250801171104)]
public class AddIncidentManagementInvestigationPreventiveActionsTable : Migration
{
    public override void Up()
    {
        // assigned_to is a plain AsInt32 column with no foreign key. created_by and modified_by
        // differ: they are declared INT UNSIGNED through AsCustom, and the keys below reference
        // them.
        Create.Table("incident_management_investigation_preventive_actions")
            .WithColumn("id")
            .AsInt32()
            .PrimaryKey()
            .Identity()
            .WithColumn("investigation_id")
            .AsInt32().NotNullable()
            .WithColumn("task_id")
            .AsInt32().NotNullable()
            .WithColumn("assigned_to")
            .AsInt32().NotNullable()
            .WithColumn("created_by")
            .AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on")
            .AsDateTime().NotNullable()
            .WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by")
            .AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("modified_on")
            .AsDateTime().Nullable()
            .WithColumn("status")
            .AsByte().NotNullable();

        Create.ForeignKey("fk_created_by_user_preventive")
            .FromTable("incident_management_investigation_preventive_actions").ForeignColumn("created_by")
            .ToTable("users").PrimaryColumn("id");

        Create.ForeignKey("fk_modified_by_user_preventive")
            .FromTable("incident_management_investigation_preventive_actions").ForeignColumn("modified_by")
            .ToTable("users").PrimaryColumn("id");
    }

    public override void Down()
    {
        // The keys are removed in reverse of their creation order, before the table itself is
        // deleted.
        Delete.ForeignKey("fk_modified_by_user_preventive").OnTable("incident_management_investigation_preventive_actions");
        Delete.ForeignKey("fk_created_by_user_preventive").OnTable("incident_management_investigation_preventive_actions");

        Delete.Table("incident_management_investigation_preventive_actions");
    }
}
