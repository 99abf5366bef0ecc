/*
 * Up adds risk_score to risk_assessments and risk_score_max_limit to risk_assessment_types, both
 * nullable INT(11) columns defaulting to NULL, in one raw SQL batch. Down drops the two columns
 * the same way.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250820174100)]
    public class AddRiskSoreAndRiskScoreMaxLimit : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE risk_assessments
                ADD COLUMN risk_score INT(11) NULL DEFAULT NULL ; 

                ALTER TABLE risk_assessment_types
                ADD COLUMN risk_score_max_limit INT(11) NULL DEFAULT NULL;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE risk_assessments DROP COLUMN risk_score;
                
                ALTER TABLE risk_assessment_types DROP COLUMN risk_score_max_limit;
        ");
        }
    }
}
