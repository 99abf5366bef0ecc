/*
 * Registers the Moc V2 module with three inserts: an acm_modules row, an organisation_modules row
 * that reuses that row's id, and a separate app-Moc V2 acm_modules row. Each insert is guarded by
 * NOT EXISTS, so rerunning Up adds no duplicates.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260514104322)]
public class AddMocV2ModuleChanges : Migration
{
    public override void Up()
    {
        // The guard checks only active rows, so an inactive row named Moc V2 does not stop a new
        // active one from being inserted.
        Execute.Sql(@"
                INSERT INTO acm_modules (name, description, status)
                SELECT 'Moc V2',
                       'Management of Change V2 Module',
                       1
                WHERE NOT EXISTS (
                    SELECT 1 FROM acm_modules
                    WHERE name = 'Moc V2' AND status = 1
                );
            ");

        // This must follow the first insert because it copies the active acm_modules row's id and
        // name. The three zeros set is_mandatory, is_visible and position.
        Execute.Sql(@"
                INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
                SELECT am.id,
                       am.name,
                       0,
                       0,
                       0
                FROM acm_modules am
                WHERE am.name = 'Moc V2'
                  AND am.status = 1
                  AND NOT EXISTS (
                      SELECT 1 FROM organisation_modules om
                      WHERE om.modules = 'Moc V2'
                  );
            ");

        Execute.Sql(@"
                INSERT INTO acm_modules (name, description, status)
                SELECT 'app-Moc V2',
                       'App Management of Change V2 Module',
                       1
                WHERE NOT EXISTS (
                    SELECT 1 FROM acm_modules
                    WHERE name = 'app-Moc V2' AND status = 1
                );
            ");
    }

    /// <summary>
    /// Rows are deleted by name alone, so inactive rows with these names are removed too.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
                DELETE FROM organisation_modules WHERE modules IN ('Moc V2');
            ");

        Execute.Sql(@"
                DELETE FROM acm_modules WHERE name IN ('Moc V2', 'app-Moc V2');
            ");
    }
}
