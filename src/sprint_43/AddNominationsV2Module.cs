/*
 * Registers the Nominations V2 module in three steps. It inserts an active acm_modules row, then
 * an organisation_modules row that reuses that row's id and name, then an active 'app-Nominations
 * V2' row that gets no organisation_modules entry. NOT EXISTS guards stop a re-run of Up from
 * adding the rows again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260520090100)]
    public class AddNominationsV2Module : Migration
    {
        public override void Up()
        {
            // The guard checks only rows with status 1, so an inactive row with this name does not
            // stop another, active one from being inserted.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Nominations V2',
                   'Nominations V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Nominations V2'
                  AND status = 1
            );
        ");

            // This statement depends on the insert above, because it copies id and name from the
            // active acm_modules row; if there is no such row, nothing is added. New entries start
            // not mandatory, visible, at position 0.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Nominations V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Nominations V2'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Nominations V2',
                   'App Nominations V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Nominations V2'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Down clears organisation_modules before acm_modules. The deletes match on name
            // alone, whatever the status and whether or not Up created the row.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Nominations V2'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Nominations V2',
                'app-Nominations V2'
            );
        ");
        }
    }
}
