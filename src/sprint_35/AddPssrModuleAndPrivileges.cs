/*
 * Re-enables the portal and app PSSR modules in acm_modules; rolling back removes their privilege
 * rows and sets both modules' status back to 0.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260106144200, TransactionBehavior.Default)]
    public class AddPssrModuleAndPrivileges : Migration
    {

        public override void Up()
        {
            
            // Only rows still at status 0 are changed, so modules that are already enabled are
            // left as they are.
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            -- Step 1: Re-enable PSSR modules
            UPDATE acm_modules
            SET status = 1
            WHERE name IN ('PSSR', 'app-PSSR')
              AND status = 0;
          
        ");

            
        }

        public override void Down()
        {
            // Privileges go first, and their subquery matches modules by name regardless of
            // status.
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            -- Step 1: Delete privileges again
            DELETE FROM acm_module_privileges
            WHERE acm_module_id IN (
                SELECT id FROM acm_modules
                WHERE name IN ('PSSR', 'app-PSSR')
            );

            -- Step 2: Soft delete modules again
            UPDATE acm_modules
            SET status = 0
            WHERE name IN ('PSSR', 'app-PSSR')
              AND status <> 0;

            SET SQL_SAFE_UPDATES = 1;
        ");
        }
    }
}
