/*
 * Creates the table of approvers for an investigation, one row per approver slot with its role,
 * optional user, approval flag, action time and sequence, and ties its audit columns to users;
 * Down reverses it. Its migration number is the highest of the three investigation migrations, so
 * FluentMigrator applies it after the investigation and checks tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250801171103L)]
    public class AddIncidentManagementInvestigationApproversTable : Migration
    {
        public override void Up()
        {
            // Create incident_management_investigation_approvers table
            Create.Table("incident_management_investigation_approvers")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("investigation_id").AsInt32().NotNullable()
                .WithColumn("acm_role_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsInt32().Nullable()
                .WithColumn("is_approved").AsBoolean().WithDefaultValue(false)
                .WithColumn("action_date").AsDateTime().Nullable()
                .WithColumn("sequence").AsInt32().NotNullable()
                .WithColumn("level_of_approver").AsCustom("ENUM('LevelOne', 'LevelTwo')").Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsByte().NotNullable();

            // Foreign key constraints
            Create.ForeignKey("fk_created_by_user_approvers")
                .FromTable("incident_management_investigation_approvers").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_modified_by_user_approvers")
                .FromTable("incident_management_investigation_approvers").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Constraints are dropped first, in the reverse of the order Up added them, and then
            // the table.
            Delete.ForeignKey("fk_modified_by_user_approvers").OnTable("incident_management_investigation_approvers");
            Delete.ForeignKey("fk_created_by_user_approvers").OnTable("incident_management_investigation_approvers");
            Delete.Table("incident_management_investigation_approvers");
        }
    }
}
