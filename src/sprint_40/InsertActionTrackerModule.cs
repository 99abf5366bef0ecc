/*
 * Registers the Action Trackers module in acm_modules, links it through organisation_modules, and
 * registers an app- variant. Each insert is skipped when a matching row exists, so Up can be
 * repeated. The link insert takes its id from acm_modules, so it depends on the first insert. Only
 * the core module gets an organisation_modules row.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

/// <summary>
/// Its version is just above AddActionTrackerTables, so the tables exist before the module is
/// registered.
/// </summary>
[Migration(260410998374)]
public class InsertActionTrackerModule : Migration
{
    public override void Up()
    {
        // Create module
        Execute.Sql(@"
            INSERT INTO acm_modules 
                (name, description, status)
            SELECT 'Action Trackers',
                   'Action Trackers Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Action Trackers'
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
            WHERE am.name = 'Action Trackers'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Action Trackers'
              );
        ");

        // Create module
        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Action Trackers',
                   'App Action Trackers Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Action Trackers'
                  AND status = 1
            );
        ");
    }

    /// <summary>
    /// The link row is deleted first, then both module rows; the deletes match on name only and
    /// ignore status.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Action Trackers'
            );
        ");

        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Action Trackers',
                'app-Action Trackers'
            );
        ");
    }
}
