/*
 * Registers the Dashboard V2 module in the same way: an active 'Dashboard V2' row in acm_modules,
 * a visible, non-mandatory organisation_modules entry that reuses its id and name, and an active
 * 'app-Dashboard V2' row. Each insert is skipped when a matching row already exists. Down removes
 * the link first and then both module rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260427120002)]
public class CreateDashboardV2Module : Migration
{
    public override void Up()
    {
        InsertDashboardV2Modules();
    }

    private void InsertDashboardV2Modules()
    {
        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Dashboard V2', 'Dashboard V2 Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Dashboard V2' AND status = 1
            );
        ");

        // Must follow the acm_modules insert because it selects that row's id. The link is created
        // with is_visible 1 and position 0.
        Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 1, 0
            FROM acm_modules am
            WHERE am.name = 'Dashboard V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Dashboard V2'
              );
        ");

        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Dashboard V2', 'App Dashboard V2 Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Dashboard V2' AND status = 1
            );
        ");
    }

    public override void Down()
    {
        Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Dashboard V2';");
        Execute.Sql(@"DELETE FROM acm_modules WHERE name 
            IN ('Dashboard V2', 'app-Dashboard V2');");
    }
}
