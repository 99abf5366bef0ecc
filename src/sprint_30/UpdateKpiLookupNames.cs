/*
 * Rewords three KPI descriptions in user_kpi_master_lookup from a masculine form to a His/Her
 * form, and Down restores the old wording. Each UPDATE matches the full description exactly, so
 * rows with other text are untouched, and running either direction a second time changes nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251120101500)] 
    public class UpdateKpiLookupNames : Migration
    {
        public override void Up()
        {
            // MySQL safe update mode rejects an UPDATE whose WHERE clause uses no key column.
            // These updates filter on description, so the mode is switched off for the session
            // first.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Update Action Tracker Closure
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Action Tracker Closure assigned to Him/Her'
                WHERE description = 'Action Tracker Closure assigned to Him';
            ");

            // Update Reportable Accident
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Reportable Accident in His/Her Department'
                WHERE description = 'Reportable Accident in His Department';
            ");

            // Update Fire Accident
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Fire Accident in His/Her Department'
                WHERE description = 'Fire Accident in His Department';
            ");

            // The mode is set to 1 afterwards, whatever its value was before the migration ran.
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            // Down also matches exactly, so it would also revert a row that already read His/Her
            // before Up ran. For example, 'Fire Accident in His/Her Department' becomes 'Fire
            // Accident in His Department'.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Revert Action Tracker Closure
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Action Tracker Closure assigned to Him'
                WHERE description = 'Action Tracker Closure assigned to Him/Her';
            ");

            // Revert Reportable Accident
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Reportable Accident in His Department'
                WHERE description = 'Reportable Accident in His/Her Department';
            ");

            // Revert Fire Accident
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Fire Accident in His Department'
                WHERE description = 'Fire Accident in His/Her Department';
            ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
