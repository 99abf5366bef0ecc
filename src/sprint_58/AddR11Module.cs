/*
 * Adds R11 and app-R11 to acm_modules and copies R11 into organisation_modules as optional, hidden
 * and at position 0; rollback deletes them. Each insert first checks for an existing row, so
 * running Up again adds nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    [Migration(260918113500)]
    public class AddR11Module : Migration
    {
        public override void Up()
        {
            // The guard only looks for an active row (status = 1), so an inactive R11 row does not
            // stop a new active one from being inserted.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'R11',
                   'R11 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'R11'
                  AND status = 1
            );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-R11',
                   'App R11 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-R11'
                  AND status = 1
            );
        ");

            // This copies the acm_modules id and name into organisation_modules. Only R11 is
            // copied here, not app-R11.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('R11')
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
            // Rows are matched by name alone, so rollback also removes inactive rows, or rows with
            // these names that existed before Up.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'R11'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'R11',
                'app-R11'
            );
        ");
        }
    }
}
