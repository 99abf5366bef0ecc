/*
 * Registers Inventory and app-Inventory rows in acm_modules and adds Inventory to
 * organisation_modules. Each insert is guarded, so a rerun adds nothing already present.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    [Migration(260529100000, TransactionBehavior.Default)]
    public class AddInventoryModule : Migration
    {
        public override void Up()
        {
            // INSERT ... SELECT with NOT EXISTS: if an active 'Inventory' row exists, the SELECT
            // yields no row and nothing is inserted. An inactive row does not block a new insert.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Inventory',
                   'Inventory Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Inventory'
                  AND status = 1
            );
        ");
            // Must follow the first insert, because it copies that row's id and name. The guard
            // here checks only the name and ignores status.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Inventory'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Inventory'
              );
        ");
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Inventory',
                   'App Inventory Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Inventory'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Runs before the acm_modules delete, reversing Up's order. Both deletes match by
            // name, so they also remove rows of any status.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Inventory'
            );
        ");
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Inventory',
                'app-Inventory'
            );
        ");
        }
    }
}
