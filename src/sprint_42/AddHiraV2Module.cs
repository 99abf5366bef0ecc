/*
 * Registers an active HIRA V2 module in acm_modules, links it into organisation_modules as
 * non-mandatory and hidden at position 0, and registers a matching app module; Down removes all
 * three rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42
{

    [Migration(260430120000, TransactionBehavior.Default)]
    public class AddHiraV2Module : Migration
    {
        public override void Up()
        {
            // The NOT EXISTS guard means a rerun inserts nothing while an active row with this
            // name exists.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'HIRA V2',
                   'HIRA V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'HIRA V2'
                  AND status = 1
            );
        ");

            // Must follow the insert above, since it copies that row's id and name; the link is
            // added only if no link with this module name exists yet.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'HIRA V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'HIRA V2'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-HIRA V2',
                   'App HIRA V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-HIRA V2'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // The link row goes first, before the module row it was copied from.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'HIRA V2'
            );
        ");

            // Deletes by name whatever the status, so inactive rows with these names are removed
            // too.
            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'HIRA V2',
                'app-HIRA V2'
            );
        ");
        }
    }
}
