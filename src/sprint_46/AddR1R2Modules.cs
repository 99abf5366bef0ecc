/*
 * Adds four active module rows to acm_modules and links two of them to organisation_modules; Down
 * deletes them again. Each insert is guarded by NOT EXISTS, so rerunning Up adds nothing that is
 * already present. The organisation_modules insert reads ids back from acm_modules, so it has to
 * run after the four module inserts.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46;

/// <summary>
/// FluentMigrator orders migrations by this version value, so this runs after UpdateCoursesTable,
/// whose value is lower.
/// </summary>
[Migration(2606031000_00)]
public class AddR1R2Modules : Migration
{
    /// <summary>
    /// The module guards only match rows with status 1: if an 'r1' row exists with status 0, a
    /// second 'r1' row with status 1 is inserted. The last step copies id and name for 'r1' and
    /// 'r2' only and skips any name already in organisation_modules.
    /// </summary>
    public override void Up()
    {
        //Add Module r1
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r1',
                   'r1 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r1'
                  AND status = 1
            );
        ");

        //Add Module app-r1
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r1',
                   'App r1 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r1'
                  AND status = 1
            );
        ");

        //Add Module r2
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r2',
                   'r2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r2'
                  AND status = 1
            );
        ");

        //Add Module app-r2
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r2',
                   'App r2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r2'
                  AND status = 1
            );
        ");

        //ADD DEFAULT Modules INTO organisation_modules
        Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('r1', 'r2')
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
        // Mappings go first, before the module rows whose ids they copied.
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'r1',
                'r2'
            );
        ");

        // Matches by name alone, so rows with these names at any status are removed, including
        // rows that Up's guards skipped.
        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'r1',
                'app-r1',
                'r2',
                'app-r2'
            );
        ");
    }
}
