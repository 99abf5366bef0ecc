/*
 * Registers the Health V2 module. Up adds an active 'Health V2' row to acm_modules, links it into
 * organisation_modules by copying that row's id and name, and then adds an active 'app-Health V2'
 * row. Down deletes these names from both tables. Each insert has a NOT EXISTS guard, so running
 * Up again over rows that already exist adds nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260429110000)]
public class AddHealthV2Module : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Health V2',
                   'Health V2 Module',
                   1
            FROM DUAL
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Health V2'
                  AND status = 1
            );
        ");

        // This insert must run after the first one because it reads that row's id. Its guard
        // matches on the name alone, so any existing 'Health V2' link blocks it.
        Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Health V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Health V2'
              );
        ");

        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Health V2',
                   'App Health V2 Module',
                   1
            FROM DUAL
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Health V2'
                  AND status = 1
            );
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Health V2'
            );
        ");

        // Deletes every row with either name, whatever its status, including active rows that Up
        // skipped because they already existed.
        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Health V2',
                'app-Health V2'
            );
        ");
    }
}
