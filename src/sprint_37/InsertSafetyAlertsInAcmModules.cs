/*
 * Registers Safety Alerts as a web module and as an app module in acm_modules, and exposes the web
 * module in organisation_modules. Up only inserts rows that are not already present; Down deletes
 * them by name.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Version 260318220000 runs after the safety alert tables have been created.
    /// </summary>
    [Migration(260318220000)]
    public class InsertSafetyAlertsInAcmModules : Migration
    {
        public override void Up()
        {
            // INSERT ... SELECT ... WHERE NOT EXISTS makes the step safe to repeat. Only active
            // rows are checked, so an inactive 'Safety Alerts' row does not stop a new active one
            // from being added.
            Execute.Sql(@"
            INSERT INTO acm_modules 
                (name, description, status)
            SELECT 'Safety Alerts',
                   'Safety Alerts Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Safety Alerts'
                  AND status = 1
            );
        ");

            // The new row reuses the acm_modules id as its own id and copies the name. It is
            // skipped if any organisation_modules row is already named 'Safety Alerts', whatever
            // its id.
            Execute.Sql(@"
            INSERT INTO organisation_modules 
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Safety Alerts'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Safety Alerts'
              );
        ");
            // The app variant is only added to acm_modules; it gets no organisation_modules row.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Safety Alerts',
                   'App Safety Alerts Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Safety Alerts'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Down removes every row with these names, including ones that existed before Up or
            // are inactive. organisation_modules is cleared before acm_modules, the reverse of Up.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Safety Alerts'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Safety Alerts',
                'app-Safety Alerts'
            );
        ");
        }
    }
}
