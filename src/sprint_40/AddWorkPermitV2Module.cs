/*
 * Registers the Work Permit V2 module in acm_modules, links it in organisation_modules, and
 * registers a matching app- module. Each insert is guarded by NOT EXISTS, so running Up again adds
 * no second row. The link insert reads the module id from acm_modules, so it must follow the core
 * insert. Only the core module gets an organisation_modules row.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

/// <summary>
/// Its version sits just below CreateWorkPermitV2Tables, so the module is registered before the v2
/// tables are created.
/// </summary>
[Migration(260414110000)]
public class AddWorkPermitV2Module : Migration
{
    public override void Up()
    {
        // Create core module
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Work Permit V2',
                   'Work Permit V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Work Permit V2'
                  AND status = 1
            );
        ");

        // Link to organisation
        Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Work Permit V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Work Permit V2'
              );
        ");

        // Create app module
        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Work Permit V2',
                   'App Work Permit V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Work Permit V2'
                  AND status = 1
            );
        ");
    }

    /// <summary>
    /// Removes the link row before the module rows its id was copied from. Rows are matched by name
    /// alone, so every row with these names is removed, whatever its status.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Work Permit V2'
            );
        ");

        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Work Permit V2',
                'app-Work Permit V2'
            );
        ");
    }
}
