using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_28
{
    /// <summary>
    /// Runs outside a transaction, so a failure partway through leaves the earlier statements
    /// applied; every step must tolerate being re-run against partly updated rows.
    /// </summary>
    [Migration(251104184500, TransactionBehavior.None)]
    public class UpdateUserKpiMasterLookups : Migration
    {
        /// <summary>
        /// Order matters: the renames run before the expected_number updates, because those updates
        /// match on the new descriptions and would touch no rows if run first.
        /// </summary>
        public override void Up()
        {
            // Safe-updates mode would reject these UPDATE and DELETE statements, because their
            // WHERE clauses filter on description rather than a key column.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // Marking buckets inactive
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET status = 0
                WHERE description IN (
                    'Training Manhours Achieved',
                    'Cat 4 & 5 Reported in His Department'
                );
            ");

            // Updated description of 'Action Tracker Closures' => 'Action Tracker Closure assigned to Him'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Action Tracker Closure assigned to Him'
                WHERE description = 'Action Tracker Closures';
            ");

            // Updated expected number for 'Action Tracker Closure assigned to Him'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET expected_number = 75
                WHERE description = 'Action Tracker Closure assigned to Him';
            ");

            // Updated expected number for 'Safety Walkthrough Conducted'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET expected_number = 1
                WHERE description = 'Safety Walkthrough Conducted';
            ");

            // Updated expected number for 'Safety Alert Raised'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET expected_number = 1
                WHERE description = 'Safety Alert Raised';
            ");

            // Updated Description of 'Cat 1, 2 & 3 Reported in His Department' => 'Reportable Accident in His Department' 
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Reportable Accident in His Department'
                WHERE description = 'Cat 1, 2 & 3 Reported in His Department';
            ");

            // Added new buckets with new values as 'Fire Accident in His Department' and 'Action Closure - Pertaining to their Department'
            Execute.Sql(@"
                INSERT INTO user_kpi_master_lookup (
                    organisation_id, description, acm_module_id, category_id, unit, expected_number, created_on, modified_on, created_by, modified_by, status
                )
                VALUES 
                (387, 'Fire Accident in His Department', 50, NULL, 'Number', 0, '2025-11-05 00:00:00', '2025-11-05 00:00:00', 1, 1, 1),
                (387, 'Action Closure - Pertaining to their Department', 27, NULL, 'Percentage', 75, '2025-11-05 00:00:00', '2025-11-05 00:00:00', 1, 1, 1);
            ");
            // Restores safe-updates mode for the session; if any earlier statement fails, this
            // line never runs and the mode stays off.
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        /// <summary>
        /// Reverses the renames before resetting expected numbers, the reverse of Up, so the
        /// expected_number updates find rows by their restored descriptions. The new rows are
        /// deleted by description, so any other row with the same text is removed too.
        /// </summary>
        public override void Down()
        {
            // Reversing status change for the 'Inactive' kpi_lookup_bucket
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET status = 1
                WHERE description IN (
                    'Training Manhours Achieved',
                    'Cat 4 & 5 Reported in His Department'
                );
            ");

            // Reversing description change of 'Action Tracker Closure assigned to Him'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Action Tracker Closures'
                WHERE description = 'Action Tracker Closure assigned to Him';
            ");

            // Reversing description change of 'Reportable Accident in His Department'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET description = 'Cat 1, 2 & 3 Reported in His Department'
                WHERE description = 'Reportable Accident in His Department';
            ");

            // Reversing expected number for 'Action Tracker Closure assigned to Him'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET expected_number = 30
                WHERE description = 'Action Tracker Closures';
            ");

            // Reversing expected number for 'Safety Walkthrough Conducted'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET expected_number = 3
                WHERE description = 'Safety Walkthrough Conducted';
            ");

            // Reversing expected number for 'Safety Alert Raised'
            Execute.Sql(@"
                UPDATE user_kpi_master_lookup
                SET expected_number = 45
                WHERE description = 'Safety Alert Raised';
            ");

            // Reversing Added values
            Execute.Sql(@"
                DELETE FROM user_kpi_master_lookup
                WHERE description IN (
                    'Fire Accident in His Department',
                    'Action Closure - Pertaining to their Department'
                );
            ");
        }
    }
}
