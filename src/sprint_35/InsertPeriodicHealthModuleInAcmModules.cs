/*
 * Registers the Periodic Health Checkup module: one row in acm_modules, a matching row in
 * organisation_modules and a separate 'app-' row in acm_modules. Each insert is guarded by NOT
 * EXISTS, so rerunning Up adds no duplicates.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260114100100)]
    public class InsertPeriodicHealthModuleInAcmModules : Migration
    {
        public override void Up()
        {
            // Only an active row (status = 1) with this name blocks the insert; a row with any
            // other status does not.
            Execute.Sql(@"
            INSERT INTO acm_modules 
                (name, description, status)
            SELECT 'Periodic Health Checkup',
                   'Periodic Health Checkup Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Periodic Health Checkup'
                  AND status = 1
            );
        ");

            // Must run after the first insert, because it copies the module's id and name from
            // acm_modules, making organisation_modules.id equal the acm_modules id. The entry is
            // optional (is_mandatory 0), visible and at position 0. Its guard matches on name
            // alone.
            Execute.Sql(@"
            INSERT INTO organisation_modules 
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Periodic Health Checkup'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Periodic Health Checkup'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Periodic Health Checkup',
                   'App Periodic Health Checkup Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Periodic Health Checkup'
                  AND status = 1
            );
        ");
        }

        /// <summary>
        /// Deletes by name whatever the status, removing the organisation_modules row before the
        /// acm_modules rows it was copied from.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Periodic Health Checkup'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Periodic Health Checkup',
                'app-Periodic Health Checkup'
            );
        ");
        }
    }
}
