/*
 * Moves the validated status from suffixed values to plain Validated across the schema. It first
 * sets past_tense_name in three status lookup tables and status_name in
 * module_assigned_to_preferences. It then changes the incident_status ENUM columns of incidents,
 * incident_status_users and incident_history. Each ENUM change takes three steps: widen the ENUM
 * to hold both values, move the rows across, then narrow it to drop the old value. Down runs the
 * same pattern in the other direction, and safe-update mode stays off for the whole run so updates
 * may filter on non-key columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// This version is the lowest among these migrations, so it is applied before
    /// RenameValidatedStatusNameOnly, while the lookup rows still carry their suffixed names.
    /// </summary>
    [Migration(250913141516, TransactionBehavior.Default)]
    public class RenameValidatedStatusWithSafeUpdate : Migration
    {
        /// <summary>
        /// Narrowing an ENUM straight to the new list would hit rows still holding Validated_1.
        /// Under MySQL strict mode the ALTER fails, and otherwise those values become the empty
        /// string. Example: an incident at Validated_1 stays valid after the widening ALTER and
        /// becomes Validated after the UPDATE. By the time of the narrowing ALTER, no row holds the
        /// value it removes.
        /// </summary>
        public override void Up()
        {
            // Disable MySQL Safe Updates
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // --- UPDATE SECTION (wrapped in SAFE_UPDATES=0) ---

            Execute.Sql(@"
                UPDATE incident_management_incident_statuses
                SET past_tense_name = 'Validated'
                WHERE name IN ('Validated_1', 'Validated_2');
            ");

            // Investigation statuses match on Validate_1 and Validate_2, spelt without the d,
            // unlike the other two lookup tables.
            Execute.Sql(@"
                UPDATE incident_management_investigation_statuses
                SET past_tense_name = 'Validated'
                WHERE name IN ('Validate_1', 'Validate_2');
            ");

            Execute.Sql(@"
                UPDATE task_statuses
                SET past_tense_name = 'Validated'
                WHERE name IN ('Validated_1', 'Validated_2');
            ");

            // module_assigned_to_preferences keys on status_name, so any row naming either old
            // value is rewritten to match the new name.
            Execute.Sql(@"
                UPDATE module_assigned_to_preferences
                SET status_name = 'Validated'
                WHERE status_name IN ('Validated_1', 'Validated_2');
            ");

            // --- ENUM CHANGES ---

            // Step 1: Add 'Validated' but keep 'Validated_1'
            Execute.Sql(@"
                ALTER TABLE incidents
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1','Validated')
                DEFAULT 'Open';
            ");

            // Migrate existing rows from Validated_1 → Validated
            Execute.Sql(@"
                UPDATE incidents
                SET incident_status = 'Validated'
                WHERE incident_status IN ('Validated_1');
            ");

            // Step 2: Remove Validated_1
            Execute.Sql(@"
                ALTER TABLE incidents
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated')
                DEFAULT 'Open';
            ");

            // Step 1: Add 'Validated' (keep Validated_1 temporarily)
            Execute.Sql(@"
                ALTER TABLE incident_status_users
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1','Validated')
                NOT NULL;
            ");

            // Migrate rows
            Execute.Sql(@"
                UPDATE incident_status_users
                SET incident_status = 'Validated'
                WHERE incident_status = 'Validated_1';
            ");

            // Step 2: Remove Validated_1
            Execute.Sql(@"
                ALTER TABLE incident_status_users
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated')
                NOT NULL;
            ");

            // Step 1: Add 'Validated' (keep Validated_1 for now)
            Execute.Sql(@"
                ALTER TABLE incident_history
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1','Validated');
            ");

            // Migrate rows
            Execute.Sql(@"
                UPDATE incident_history
                SET incident_status = 'Validated'
                WHERE incident_status = 'Validated_1';
            ");

            // Step 2: Remove Validated_1
            Execute.Sql(@"
                ALTER TABLE incident_history
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated');
            ");

            // Re-enable MySQL Safe Updates
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        /// <summary>
        /// Down reverses Up table by table. The lookup updates match on past_tense_name =
        /// 'Validated', so any row that already had that past tense before Up is rewritten too.
        /// </summary>
        public override void Down()
        {
            // Disable MySQL Safe Updates
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // === UPDATES ===
            Execute.Sql(@"
                UPDATE incident_management_incident_statuses
                SET past_tense_name = 'Validate_1'
                WHERE past_tense_name = 'Validated';
            ");

            Execute.Sql(@"
                UPDATE incident_management_investigation_statuses
                SET past_tense_name = 'Validate_1'
                WHERE past_tense_name = 'Validated';
            ");

            Execute.Sql(@"
                UPDATE task_statuses
                SET past_tense_name = 'Validated_1'
                WHERE past_tense_name = 'Validated';
            ");

            // Both Validated_1 and Validated_2 rows became Validated in Up, so after Down they all
            // come back as Validated_1.
            Execute.Sql(@"
                UPDATE module_assigned_to_preferences
                SET status_name = 'Validated_1'
                WHERE status_name = 'Validated';
            ");

            // === ENUM CHANGES ===

            // incidents
            Execute.Sql(@"
                ALTER TABLE incidents
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1','Validated')
                DEFAULT 'Open';
            ");

            // With both values allowed, every incident at Validated moves back to Validated_1
            // before the narrowing ALTER removes Validated.
            Execute.Sql(@"
                UPDATE incidents
                SET incident_status = 'Validated_1'
                WHERE incident_status = 'Validated';
            ");

            // MODIFY COLUMN replaces the whole column definition, so DEFAULT 'Open' is restated
            // here. Leaving it out would drop the default.
            Execute.Sql(@"
                ALTER TABLE incidents
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1')
                DEFAULT 'Open';
            ");

            // incident_status_users
            Execute.Sql(@"
                ALTER TABLE incident_status_users
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1','Validated')
                NOT NULL;
            ");

            // This is the same move for the per-user status rows. The NOT NULL in each ALTER is
            // restated for the same reason.
            Execute.Sql(@"
                UPDATE incident_status_users
                SET incident_status = 'Validated_1'
                WHERE incident_status = 'Validated';
            ");

            Execute.Sql(@"
                ALTER TABLE incident_status_users
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1')
                NOT NULL;
            ");

            // incident_history
            Execute.Sql(@"
                ALTER TABLE incident_history
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1','Validated');
            ");

            // incident_history's column is declared with neither DEFAULT nor NOT NULL, so it stays
            // nullable through every step.
            Execute.Sql(@"
                UPDATE incident_history
                SET incident_status = 'Validated_1'
                WHERE incident_status = 'Validated';
            ");

            // After this narrowing, no incident_status column in the three tables accepts
            // Validated.
            Execute.Sql(@"
                ALTER TABLE incident_history
                MODIFY COLUMN incident_status 
                ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated_1');
            ");

            // Re-enable MySQL Safe Updates
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }

}
