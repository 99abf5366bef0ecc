/*
 * Adds two nullable integer columns through raw SQL: department_id on risk_assessment_activities
 * and organisation_id on risk_assessment_activity_subactivity. Down drops the same two columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250820102000)]
    public class AddDeptAndOrgIdToRiskAssessmentTables : Migration
    {
        /// <summary>
        /// Both columns are declared NULL with no default, so existing rows receive NULL and the
        /// ALTER succeeds on tables that already hold data.
        /// </summary>
        public override void Up()
        {
            // Add department_id to risk_assessment_activities
            Execute.Sql(@"
                ALTER TABLE risk_assessment_activities
                ADD COLUMN department_id INT NULL;
            ");

            // Add organisation_id to risk_assessment_activity_subactivity
            Execute.Sql(@"
                ALTER TABLE risk_assessment_activity_subactivity
                ADD COLUMN organisation_id INT NULL;
            ");
        }

        public override void Down()
        {
            // Rollback: Remove the columns
            Execute.Sql(@"
                ALTER TABLE risk_assessment_activities
                DROP COLUMN department_id;
            ");

            Execute.Sql(@"
                ALTER TABLE risk_assessment_activity_subactivity
                DROP COLUMN organisation_id;
            ");
        }
    }
}
