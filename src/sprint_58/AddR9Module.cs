/*
 * Registers R9 as a module. Up adds active 'R9' and 'app-R9' rows to acm_modules, then links 'R9'
 * alone into organisation_modules, copying its acm_modules id and name and setting is_mandatory,
 * is_visible and position to 0. Each insert first checks NOT EXISTS, so reruns insert nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is above CreateR9Tables' 260918111000, so it is applied after the r9 tables are
    /// created.
    /// </summary>
    [Migration(260918111500)]
    public class AddR9Module : Migration
    {
        /// <summary>
        /// Step 3 selects from acm_modules the row step 1 added, so this order is required. The
        /// status = 1 condition in steps 1 and 2 means an inactive row with the same name does not
        /// prevent the insert.
        /// </summary>
        public override void Up()
        {
            // 1. Insert into acm_modules table
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'R9',
                   'R9 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'R9'
                  AND status = 1
            );
        ");

            // 2. Insert into acm_modules table for app-R9
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-R9',
                   'App R9 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-R9'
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
            WHERE am.name IN ('R9')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        /// <summary>
        /// Matches on name only, so it deletes these rows whatever their status or origin.
        /// organisation_modules is cleared first.
        /// </summary>
        public override void Down()
        {
            // Rollback organisation_modules data
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'R9'
            );
        ");

            // Rollback acm_modules data
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'R9',
                'app-R9'
            );
        ");
        }
    }
}
