/*
 * Registers a Bulk Export module with three inserts: an active acm_modules row, a matching
 * organisation_modules row, and a separate active 'app-Bulk Export' acm_modules row. Each insert
 * is skipped when its row already exists, so running Up again adds no duplicates. Down deletes
 * those rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    /// <summary>
    /// As in the other module migrations, the organisation_modules row takes the acm_modules id.
    /// </summary>
    [Migration(260514143313)]
    public class AddBulkExportModule : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Bulk Export',
                   'Bulk Export Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Bulk Export'
                  AND status = 1
            );
        ");

            // Must follow the first insert, which supplies the active row whose id and name it
            // copies; if no active 'Bulk Export' row exists, nothing is inserted.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Bulk Export'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Bulk Export'
              );
        ");

            // The 'app-' entry gets no organisation_modules row.
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Bulk Export',
                   'App Bulk Export Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Bulk Export'
                  AND status = 1
            );
        ");
        }


        public override void Down()
        {
            // organisation_modules rows go first. Rows are matched by name only, so matching rows
            // with any status are deleted, including ones that existed before Up.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Bulk Export'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Bulk Export',
                'app-Bulk Export'
            );
        ");
        }
    }
}
