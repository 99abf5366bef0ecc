/*
 * Sets risk_score_max_limit to 27 on every risk assessment type of one organisation, chosen as the
 * first one whose name matches a LIKE pattern. Down sets that limit back to NULL, whatever it held
 * before.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250915175215, TransactionBehavior.Default)]
    public class HandleRiskScoreMaxLimitForHIRATypes : Migration
    {
        public override void Up()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // LIMIT 1 keeps the subquery to a single id when several names match, so the =
            // comparison does not fail. If no organisation matches, the subquery yields NULL,
            // organisation_id = NULL is never true, and no row changes.
            Execute.Sql(@"
                UPDATE risk_assessment_types set risk_score_max_limit = 27
                where organisation_id = (select id from organisations where organisation_name like '%GALBETIA%' LIMIT 1);
            ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
                UPDATE risk_assessment_types set risk_score_max_limit = null
                where organisation_id = (select id from organisations where organisation_name like '%GALBETIA%' LIMIT 1);
            ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
