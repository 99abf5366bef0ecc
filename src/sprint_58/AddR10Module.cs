/*
 * Registers R10 as a module. Up adds active 'R10' and 'app-R10' rows to acm_modules, then links
 * only 'R10' into organisation_modules, reusing its acm_modules id and name with is_mandatory,
 * is_visible and position all 0. Each insert is guarded by NOT EXISTS, so running Up again adds
 * nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is higher than CreateR10Tables' 260918112000, and FluentMigrator applies
    /// migrations in ascending version order, so this runs after the r10 tables exist.
    /// </summary>
    [Migration(260918112500)]
    public class AddR10Module : Migration
    {
        /// <summary>
        /// Step 3 selects the row that step 1 creates, so the steps must stay in this order. The
        /// guards in steps 1 and 2 match only status = 1, so a row with the same name but another
        /// status does not block the insert.
        /// </summary>
        public override void Up()
        {
            // 1. Insert into acm_modules table
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'R10',
                   'R10 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'R10'
                  AND status = 1
            );
        ");

            // 2. Insert into acm_modules table for app-R10
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-R10',
                   'App R10 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-R10'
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
            WHERE am.name IN ('R10')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        /// <summary>
        /// Deletes by name alone, whatever the row's status or whichever migration added it. The
        /// organisation_modules link goes first, before its acm_modules source row.
        /// </summary>
        public override void Down()
        {
            // Rollback organisation_modules data
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'R10'
            );
        ");

            // Rollback acm_modules data
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'R10',
                'app-R10'
            );
        ");
        }
    }
}
