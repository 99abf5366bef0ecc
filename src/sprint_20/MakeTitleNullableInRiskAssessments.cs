/*
 * Lets risk_assessments.title be NULL. Down restores NOT NULL: in strict SQL mode it fails while
 * any title is NULL, and otherwise MySQL turns those titles into empty strings.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250818200100, TransactionBehavior.Default)]
    public class MakeTitleNullableInRiskAssessments : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE risk_assessments
            MODIFY COLUMN title VARCHAR(255) NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE risk_assessments
            MODIFY COLUMN title VARCHAR(255) NOT NULL;
        ");
        }
    }
}
