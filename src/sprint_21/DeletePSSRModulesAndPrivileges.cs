/*
 * Removes the privilege rows of the modules named PSSR and app-PSSR, then marks those modules
 * inactive by setting status to 0, keeping the module rows themselves.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250902104500, TransactionBehavior.Default)]
    public class DeletePSSRModulesAndPrivileges : Migration
    {
        public override void Up()
        {
            // Safe-update mode is turned off around the DELETE and UPDATE and set back to 1 at the
            // end, whatever its value was before.
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            -- Step 1: Delete privileges for PSSR modules (name-based)
            DELETE FROM acm_module_privileges
            WHERE acm_module_id IN (
                SELECT id FROM acm_modules
                WHERE name IN ('PSSR', 'app-PSSR')
            )
            AND EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name IN ('PSSR', 'app-PSSR')
            );

            -- Step 2: Soft delete PSSR modules (safe update)
            UPDATE acm_modules
            SET status = 0
            WHERE name IN ('PSSR', 'app-PSSR')
              AND status <> 0;

            SET SQL_SAFE_UPDATES = 1;
        ");
        }

        public override void Down()
        {
            // Only the modules are reactivated; the deleted privilege rows are not recreated, and
            // any of these modules that were already at status 0 before Up become active too.
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            -- Only restore modules if they were soft deleted
            UPDATE acm_modules
            SET status = 1
            WHERE name IN ('PSSR', 'app-PSSR')
              AND status = 0;

            SET SQL_SAFE_UPDATES = 1;
        ");
        }
    }
}
