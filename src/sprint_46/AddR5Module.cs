/*
 * Adds the 'r5' and 'app-r5' rows to acm_modules and copies the active 'r5' row into
 * organisation_modules with its flags at 0; Down deletes them by name. Each insert first checks
 * for an existing row, so a rerun of Up adds no duplicate. CreateR5Tables has the lower version,
 * so it runs before this migration.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 04, 10:45:00
    [Migration(260604104500)]
    public class AddR5Module : Migration
    {
        public override void Up()
        {
            // Only an active row blocks the insert: an existing ('r5', 1) row stops it, while
            // ('r5', 0) does not, and a new active row is added alongside it.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r5',
                   'r5 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r5'
                  AND status = 1
            );
        ");
        
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r5',
                   'App r5 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r5'
                  AND status = 1
            );
        ");

            // Reads from acm_modules after the inserts above, so the 'r5' row just added is the
            // one copied. With id 12 the result is (12, 'r5', 0, 0, 0).
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('r5')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'r5'
            );
        ");

            // Any row named 'r5' or 'app-r5' is deleted, including rows that were already present
            // before Up.
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'r5',
                'app-r5'
            );
        ");
        }
    }
}
