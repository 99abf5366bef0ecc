/*
 * Registers an Investigations module: an active acm_modules row named 'Investigations', an
 * organisation_modules entry built from it, and an active 'app-Investigations' acm_modules row.
 * Each insert is guarded by NOT EXISTS, so rerunning Up adds no duplicates, and Down deletes the
 * rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260409161300, TransactionBehavior.None)]
    public class AddInvestigationsModule : Migration
    {
        public override void Up()
        {
            // The guard only looks at active rows, so an existing 'Investigations' row with a
            // status other than 1 does not stop a new one being inserted.
            Execute.Sql(@"
            INSERT INTO acm_modules 
                (name, description, status)
            SELECT 'Investigations',
                   'Investigations Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Investigations'
                  AND status = 1
            );
        ");
            // Copies the acm_modules id into organisation_modules.id so the two rows share a key,
            // which means this must run after the insert above has made that row. The entry is
            // optional (is_mandatory 0), visible, and at position 0.
            Execute.Sql(@"
            INSERT INTO organisation_modules 
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Investigations'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Investigations'
              );
        ");
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Investigations',
                   'App Investigations Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Investigations'
                  AND status = 1
            );
        ");
        }
        /// <summary>
        /// Deletes every row with these names, whatever its status, removing organisation_modules
        /// entries before their acm_modules rows.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Investigations'
            );
        ");
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Investigations',
                'app-Investigations'
            );
        ");
        }
    }
}
