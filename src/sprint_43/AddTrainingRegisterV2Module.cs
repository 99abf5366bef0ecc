/*
 * Registers the Training Register V2 module. It inserts an active acm_modules row, an
 * organisation_modules row built from that row's id and name, and an active 'app-Training Register
 * V2' row that goes into acm_modules alone. Guarded inserts make running Up again add no
 * duplicates.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    /// <summary>
    /// This version is higher than that of CreateTrainingRegisterV2Tables, so this migration runs
    /// after those tables are created.
    /// </summary>
    [Migration(260520110100)]
    public class AddTrainingRegisterV2Module : Migration
    {
        public override void Up()
        {
            // NOT EXISTS counts only rows with status 1, so an inactive 'Training Register V2' row
            // would not prevent a second, active one.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Training Register V2',
                   'Training Register V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Training Register V2'
                  AND status = 1
            );
        ");

            // This sets organisation_modules.id to the acm_modules id, so it needs the row from
            // the statement above. The existence check here is on the module name only, not on
            // status.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Training Register V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Training Register V2'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Training Register V2',
                   'App Training Register V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Training Register V2'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Training Register V2'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Training Register V2',
                'app-Training Register V2'
            );
        ");
        }
    }
}
