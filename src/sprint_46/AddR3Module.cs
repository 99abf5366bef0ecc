/*
 * Adds the 'r3' and 'app-r3' rows to acm_modules and copies the 'r3' row into
 * organisation_modules; Down deletes those names again. Each insert is guarded, so running Up a
 * second time adds no second active row. Its version number is above CreateR3Tables', so
 * FluentMigrator applies it after the r3 tables exist.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 03, 10:20:00
    [Migration(260603102000)]
    public class AddR3Module : Migration
    {
        public override void Up()
        {
            // The SELECT yields a row only when no active 'r3' exists: with ('r3', status 1)
            // present nothing is inserted, but an 'r3' row with status 0 does not count and a
            // second 'r3' row is added.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r3',
                   'r3 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r3'
                  AND status = 1
            );
        ");
        
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r3',
                   'App r3 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r3'
                  AND status = 1
            );
        ");

            // The copied row reuses the acm_modules id, so id 57 gives (57, 'r3', 0, 0, 0). The
            // guard compares names only, and 'app-r3' is not copied.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('r3')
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
                'r3'
            );
        ");

            // Matches by name at any status, so 'r3' rows that existed before Up, which Up
            // skipped, are deleted as well.
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'r3',
                'app-r3'
            );
        ");
        }
    }
}
