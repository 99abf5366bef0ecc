/*
 * Seeds the r6 and app-r6 modules into acm_modules and links only r6 into organisation_modules,
 * skipping each insert whose row already exists; Down deletes these rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    /// <summary>
    /// Adds r6 and app-r6 modules to AcmModules and seeds r6 into OrganisationModule.
    /// </summary>
    [Migration(260604105500)]
    public class AddR6Module : Migration
    {
        /// <summary>
        /// The inserts run in order because the organisation_modules insert reads the ids of the
        /// acm_modules rows; each linked row reuses that id and starts not mandatory, not visible
        /// and at position 0.
        /// </summary>
        public override void Up()
        {
            // === acm_modules ===

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'r6',
                   'r6 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'r6'
                  AND status = 1
            );
        ");

            // Like the r6 insert above, the NOT EXISTS guard matches only rows with status 1, so
            // an app-r6 row with another status does not stop a second row being added.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-r6',
                   'App r6 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-r6'
                  AND status = 1
            );
        ");

            // === organisation_modules ===
            // modules field stores the module name (e.g. "r6"), not the integer status value

            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name IN ('r6')
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
        }

        public override void Down()
        {
            // Link rows are removed before the module rows they were copied from.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'r6'
            );
        ");

            // Rows are deleted by name whatever their status, so matching rows that existed before
            // Up are removed too.
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'r6',
                'app-r6'
            );
        ");
        }
    }
}
