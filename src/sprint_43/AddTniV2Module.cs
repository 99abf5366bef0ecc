/*
 * Registers the TNI V2 module. It inserts an active 'TNI V2' acm_modules row and an
 * organisation_modules entry copied from it, then an active 'app-TNI V2' row that stays in
 * acm_modules only. Each insert is skipped when its row already exists.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    /// <summary>
    /// This version is higher than that of CreateTniV2Tables, so FluentMigrator applies this
    /// migration after those tables are created.
    /// </summary>
    [Migration(260519220100)]
    public class AddTniV2Module : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'TNI V2',
                   'TNI V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'TNI V2'
                  AND status = 1
            );
        ");

            // This statement reads the row inserted just before it, so the two statements must
            // keep this order. The new entry takes the module's id and is optional (is_mandatory
            // 0), visible, and at position 0.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'TNI V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'TNI V2'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-TNI V2',
                   'App TNI V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-TNI V2'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Rows are removed by name regardless of status, with organisation_modules cleared
            // before acm_modules.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'TNI V2'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'TNI V2',
                'app-TNI V2'
            );
        ");
        }
    }
}
