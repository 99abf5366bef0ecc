/*
 * Registers a Library V2 module in acm_modules, mirrors it into organisation_modules under the
 * same id, and adds a separate app-Library V2 module. Each insert is skipped when its row already
 * exists, and Down deletes these rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260506121314, TransactionBehavior.Default)]
public class InsertLibraryVersion2Module : Migration
{
    public override void Up()
    {
        // The guard matches only active rows, so an inactive Library V2 row does not stop a new
        // active one from being inserted.
        Execute.Sql(@"
            INSERT INTO acm_modules 
                (name, description, status)
            SELECT 'Library V2',
                   'Library V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Library V2'
                  AND status = 1
            );
        ");
        // This insert must run after the first one because it copies that row's id and name. It is
        // skipped if any organisation_modules row named Library V2 exists; otherwise the module
        // starts hidden, optional and at position 0.
        Execute.Sql(@"
            INSERT INTO organisation_modules 
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Library V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Library V2'
              );
        ");

        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Library V2',
                   'App Library V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Library V2'
                  AND status = 1
            );
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Library V2'
            );
        ");
        // Rows are removed by name whatever their status, including any that existed before Up
        // ran.
        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Library V2',
                'app-Library V2'
            );
        ");
    }
}
