/*
 * Adds the 'r4' and 'app-r4' rows to acm_modules and links only 'r4' into organisation_modules;
 * Down removes both names. The NOT EXISTS guards let Up be rerun without adding a second active
 * row. Its version is above CreateR4Tables', so the r4 tables already exist when this runs.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 04, 10:35:00
    [Migration(260604103500)]
    public class AddR4Module : Migration
    {
        public override void Up()
        {
            // Nothing is inserted if an 'r4' row with status 1 exists. A row with another status
            // is ignored by the check, so a second 'r4' row is then added.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r4',
                   'r4 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r4'
                  AND status = 1
            );
        ");
        
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r4',
                   'App r4 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r4'
                  AND status = 1
            );
        ");

            // The id and name are taken from the active 'r4' row, and all three flags are written
            // as 0. If organisation_modules already has a row named 'r4', whatever its id, no row
            // is inserted.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('r4')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        /// <summary>
        /// Runs in reverse of Up, so the organisation_modules row copied from acm_modules is
        /// removed first. Deletion is by name alone, regardless of status.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'r4'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'r4',
                'app-r4'
            );
        ");
        }
    }
}
