/*
 * Creates, and on rollback drops, a table holding a transition history text per organisation and
 * risk assessment, with its creation time set by a database default.
 */
using FluentMigrator;

[Migration(260525030200)]
public class CreateRiskAssessmentTransitionHistory : Migration
{
    public override void Up()
    {
        Create.Table("risk_assessment_transition_history")
            .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
            .WithColumn("org_id").AsInt32().NotNullable()
            .WithColumn("risk_assessment_id").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("status").AsBoolean().Nullable()
            .WithColumn("transition_history").AsString(int.MaxValue).Nullable();
        // MySQL-specific SQL that can only run once the table exists: modified_on stays null on
        // insert and takes the current time on every later update of the row.
        Execute.Sql("ALTER TABLE risk_assessment_transition_history MODIFY modified_on DATETIME NULL ON UPDATE CURRENT_TIMESTAMP;");
    }

    public override void Down()
    {
        Delete.Table("risk_assessment_transition_history");
    }
}
