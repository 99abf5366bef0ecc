/*
 * Registers a Precast module in the same way as the section and project migrations, but creates no
 * tables. It adds an active 'Precast' row to acm_modules, an organisation_modules row that copies
 * its id, and an 'app-Precast' catalogue row. Down removes those rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_50
{
    [Migration(260710141356)]
    public class AddPrecastModule : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Precast',
                   'Precast Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Precast'
                  AND status = 1
            );
        ");

            // Must follow the first insert, because it reads the id of the active 'Precast'
            // catalogue row. If that row is absent, or an organisation_modules 'Precast' row
            // already exists, nothing is inserted.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Precast'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Precast'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Precast',
                   'App Precast Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Precast'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Deleted before the acm_modules rows. Matching on name removes every row with that
            // name, active or not.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Precast'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Precast',
                'app-Precast'
            );
        ");
        }
    }
}
