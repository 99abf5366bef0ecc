/*
 * Adds an enable_plant_kpi flag to organisation_preferences, off by default, and turns it on for
 * one organisation chosen by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250813151705, TransactionBehavior.Default)]
    public class AddPlantKpiRelatedPreferences : Migration
    {
        public override void Up()
        {
            // The subquery returns the id of the first organisation whose name matches the LIKE
            // pattern. If no name matches, it yields NULL, so org_id = NULL matches no row and
            // every flag stays at 0.
            Execute.Sql(@"
                ALTER TABLE organisation_preferences
                ADD COLUMN enable_plant_kpi TINYINT(1) NOT NULL DEFAULT 0;

                SET SQL_SAFE_UPDATES = 0;

                UPDATE organisation_preferences
                SET enable_plant_kpi = 1
                WHERE org_id = (SELECT id from organisations where organisation_name like '%GALBETIA Beta%' LIMIT 1);

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"ALTER TABLE organisation_preferences DROP COLUMN enable_plant_kpi;");
        }
    }
}
