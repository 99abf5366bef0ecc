/*
 * Renames one plant KPI lookup description to add a (YTD) suffix, and Down removes the suffix
 * again. Rows are matched by their exact description text, so a row already renamed is left alone.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260202153000)]
    public class UpdateActionClosureKpiLookupDescription : Migration
    {
        public override void Up()
        {
            // Safe-updates mode rejects an UPDATE whose WHERE clause uses no key column, so the
            // mode is turned off around the update. It is then set to 1 afterwards, whatever its
            // earlier value was.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
            UPDATE plant_kpi_master_lookup
            SET description = 'Action Tracker Closure for Whole Plant (YTD)'
            WHERE description = 'Action Tracker Closure for Whole Plant';
        ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
            UPDATE plant_kpi_master_lookup
            SET description = 'Action Tracker Closure for Whole Plant'
            WHERE description = 'Action Tracker Closure for Whole Plant (YTD)';
        ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
