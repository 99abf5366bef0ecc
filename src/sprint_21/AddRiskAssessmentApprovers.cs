/*
 * Up creates risk_assessment_approvers, whose rows tie a risk assessment to a role, an optional
 * user, a sequence, a level and an approval flag, with foreign keys to risk_assessments and users.
 * It also adds a nullable past_tense_name VARCHAR(100) column to risk_assessment_statuses, and
 * Down drops the keys, the table and that column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250821114500)]
    public class AddRiskAssessmentApprovers : Migration
    {
        public override void Up()
        {
            Create.Table("risk_assessment_approvers")
                  .WithColumn("id").AsInt32().PrimaryKey().Identity()
                  .WithColumn("risk_assessment_id").AsInt32().NotNullable()
                  .WithColumn("acm_role_id").AsInt32().NotNullable()
                  .WithColumn("user_id").AsCustom("INT UNSIGNED").Nullable()
                  .WithColumn("is_approved").AsBoolean().NotNullable().WithDefaultValue(false)
                  .WithColumn("level_of_approver").AsCustom("ENUM('LevelOne','LevelTwo')").Nullable()
                  .WithColumn("sequence").AsInt32().NotNullable()
                  .WithColumn("created_by").AsInt32().NotNullable()
                  .WithColumn("created_on").AsDateTime().NotNullable()
                  .WithColumn("modified_by").AsInt32().Nullable()
                  .WithColumn("modified_on").AsDateTime().Nullable()
                  .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Both foreign keys are added after the table exists, and Down drops them before the
            // table itself.
            Create.ForeignKey("fk_risk_assessment_approvers_risk_assessment")
                  .FromTable("risk_assessment_approvers").ForeignColumn("risk_assessment_id")
                  .ToTable("risk_assessments").PrimaryColumn("id");

            Create.ForeignKey("fk_risk_assessment_approvers_user")
                  .FromTable("risk_assessment_approvers").ForeignColumn("user_id")
                  .ToTable("users").PrimaryColumn("id");

            // The raw SQL leaves the new column nullable with no default, so existing status rows
            // get NULL.
            Execute.Sql("ALTER TABLE risk_assessment_statuses ADD COLUMN past_tense_name VARCHAR(100);");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_risk_assessment_approvers_risk_assessment").OnTable("risk_assessment_approvers");
            Delete.ForeignKey("fk_risk_assessment_approvers_user").OnTable("risk_assessment_approvers");
            Delete.Table("risk_assessment_approvers");

            Execute.Sql("ALTER TABLE risk_assessment_statuses DROP COLUMN past_tense_name;");
        }
    }
}
