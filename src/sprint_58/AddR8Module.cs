/*
 * Registers R8 as a module. Up inserts active 'R8' and 'app-R8' rows into acm_modules, then adds
 * an organisation_modules row for 'R8' only, taking id and name from acm_modules and setting
 * is_mandatory, is_visible and position to 0. NOT EXISTS guards make each insert a no-op when its
 * row is already present.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is higher than CreateR8Tables' 260918110000, so FluentMigrator's ascending
    /// order creates the r8 tables first.
    /// </summary>
    [Migration(260918110500)]
    public class AddR8Module : Migration
    {
        /// <summary>
        /// Step 3 reads the acm_modules row that step 1 inserts, so it has to run last. Only rows
        /// with status = 1 count as already present in steps 1 and 2.
        /// </summary>
        public override void Up()
        {
            // 1. Insert into acm_modules table
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'R8',
                   'R8 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'R8'
                  AND status = 1
            );
        ");

            // 2. Insert into acm_modules table for app-R8
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-R8',
                   'App R8 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-R8'
                  AND status = 1
            );
        ");

            // 3. Insert into organisation_modules table
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('R8')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        /// <summary>
        /// Removes every row with these names in either table, regardless of status. It clears
        /// organisation_modules before acm_modules.
        /// </summary>
        public override void Down()
        {
            // Rollback organisation_modules data
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'R8'
            );
        ");

            // Rollback acm_modules data
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'R8',
                'app-R8'
            );
        ");
        }
    }
}
