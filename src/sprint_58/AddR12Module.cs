/*
 * Adds R12 and app-R12 to acm_modules and copies R12 into organisation_modules as optional, hidden
 * and at position 0; rollback removes them. Every insert is guarded by a NOT EXISTS check, so
 * running Up again adds no rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    [Migration(260918114500)]
    public class AddR12Module : Migration
    {
        public override void Up()
        {
            // Only an active R12 row (status = 1) counts as existing, so an inactive one does not
            // prevent a new active R12 from being added.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'R12',
                   'R12 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'R12'
                  AND status = 1
            );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-R12',
                   'App R12 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-R12'
                  AND status = 1
            );
        ");

            // The copy reuses the acm_modules id as the organisation_modules id and the name as
            // modules. app-R12 is not copied.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('R12')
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
            // Matching is by name only, so any R12 or app-R12 row is deleted, whatever its status
            // and whenever it was created.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'R12'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'R12',
                'app-R12'
            );
        ");
        }
    }
}
