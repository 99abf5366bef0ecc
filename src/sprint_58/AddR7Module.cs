/*
 * Registers r7 as a module. Up adds active 'r7' and 'app-r7' rows to acm_modules, then copies only
 * the 'r7' row's id and name into organisation_modules, with is_mandatory, is_visible and position
 * set to 0. Every insert checks NOT EXISTS first, so a repeated Up leaves the tables unchanged.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is above CreateR7Tables' 260916120000 and below RenameR7ModuleToUppercase's
    /// version, so it runs between them.
    /// </summary>
    [Migration(260916120500)]
    public class AddR7Module : Migration
    {
        /// <summary>
        /// Step 3 depends on the acm_modules row from step 1 and must come after it. The existence
        /// checks in steps 1 and 2 require status = 1, so a same-named row with a different status
        /// does not stop a new active row.
        /// </summary>
        public override void Up()
        {
            // 1. Insert into acm_modules table
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r7',
                   'r7 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r7'
                  AND status = 1
            );
        ");

            // 2. Insert into acm_modules table for app-r7
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r7',
                   'App r7 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r7'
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
            WHERE am.name IN ('r7')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        /// <summary>
        /// Matches lowercase names only. On rollback, RenameR7ModuleToUppercase.Down runs first and
        /// restores these names, so the deletes here find the rows.
        /// </summary>
        public override void Down()
        {
            // Rollback organisation_modules data
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'r7'
            );
        ");

            // Rollback acm_modules data
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'r7',
                'app-r7'
            );
        ");
        }
    }
}
