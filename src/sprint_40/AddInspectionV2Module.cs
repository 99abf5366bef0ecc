/*
 * Registers an 'Inspection V2' module and an 'app-Inspection V2' module in acm_modules, and adds
 * the first one to organisation_modules. Each insert is guarded, so a second run adds nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260417140000)]
    public class AddInspectionV2Module : Migration
    {
        public override void Up()
        {
            // NOT EXISTS checks only active rows (status = 1), so an inactive row with this name
            // does not stop a new active one being inserted.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Inspection V2',
                   'Inspection V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Inspection V2'
                  AND status = 1
            );
        ");

            // Must run after the acm_modules insert above, because it copies that row's id and
            // name. The new entry is not mandatory, is visible, and sits at position 0.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Inspection V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Inspection V2'
              );
        ");

            // This app variant goes only into acm_modules; no organisation_modules row is created
            // for it.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Inspection V2',
                   'App Inspection V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Inspection V2'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Inspection V2'
            );
        ");

            // Deletes by name regardless of status, so inactive rows with these names are removed
            // too.
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Inspection V2',
                'app-Inspection V2'
            );
        ");
        }
    }
}
