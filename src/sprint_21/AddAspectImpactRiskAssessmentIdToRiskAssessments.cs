/*
 * Adds a nullable integer column aspect_impact_risk_assessment_id to risk_assessments in Up and
 * drops it in Down. Both run raw MySQL with SQL_SAFE_UPDATES switched off around the ALTER and set
 * back to 1 afterward.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250818200200)]
    public class AddAspectImpactRiskAssessmentIdToRiskAssessments : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE risk_assessments
                ADD COLUMN aspect_impact_risk_assessment_id INT(11) NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE risk_assessments
                DROP COLUMN aspect_impact_risk_assessment_id;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
