/*
 * Deletes all acm_module_privileges rows belonging to modules named PSSR or app-PSSR.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260407124301, TransactionBehavior.Default)]
    public class RemovePssrPrivilegs : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            DELETE FROM acm_module_privileges
            WHERE acm_module_id IN (
                SELECT id FROM acm_modules
                WHERE name IN ('PSSR', 'app-PSSR')
            );
            
            SET SQL_SAFE_UPDATES = 1;
         ");
        }

        /// <summary>
        /// Down is empty, so the deleted privilege rows are not restored.
        /// </summary>
        public override void Down()
        {

        }
    }
}
