/*
 * Registers the Customer Complaints module as three rows: 'Customer Complaints' in acm_modules, an
 * organisation_modules row copied from it, and a separate 'app-Customer Complaints' row in
 * acm_modules. Each insert is skipped when its row already exists, so Up can run again without
 * duplicating. The organisation_modules insert must follow the first acm_modules insert because it
 * reads that row.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260225110000)]
    public class InsertCustomerComplaintsInAcmModules : Migration
    {
        public override void Up()
        {
            // The existence check counts only rows with status 1, so an inactive row with the same
            // name does not stop a new one being added.
            Execute.Sql(@"
            INSERT INTO acm_modules 
                (name, description, status)
            SELECT 'Customer Complaints',
                   'Customer Complaints Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Customer Complaints'
                  AND status = 1
            );
        ");

            // The organisation_modules row takes the acm_modules id as its own id, so both tables
            // share that key. The row is visible, optional and placed at position 0.
            Execute.Sql(@"
            INSERT INTO organisation_modules 
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Customer Complaints'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Customer Complaints'
              );
        ");
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Customer Complaints',
                   'App Customer Complaints Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Customer Complaints'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Customer Complaints'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Customer Complaints',
                'app-Customer Complaints'
            );
        ");
        }
    }
}
