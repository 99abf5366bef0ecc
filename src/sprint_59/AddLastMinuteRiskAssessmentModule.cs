/*
 * Seeds the module catalogue for Last Minute Risk Assessment. It adds an active web row and an
 * active app- row to acm_modules, and an organisation_modules entry for the web row only. The
 * organisation_modules insert reads the id from acm_modules, so it must run after the first
 * insert. Down removes the organisation entry before the catalogue rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_59;

[Migration(260915160000)]
public class AddLastMinuteRiskAssessmentModule : Migration
{
    public override void Up()
    {
        // The NOT EXISTS guard only counts rows with status 1. An inactive row with the same name
        // does not stop a new active row from being added.
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Last Minute Risk Assessment',
                   'Last Minute Risk Assessment Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Last Minute Risk Assessment'
                  AND status = 1
            );
        ");

        Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Last Minute Risk Assessment'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Last Minute Risk Assessment'
              );
        ");

        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Last Minute Risk Assessment',
                   'App Last Minute Risk Assessment Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Last Minute Risk Assessment'
                  AND status = 1
            );
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Last Minute Risk Assessment'
            );
        ");

        // This deletes by name whatever the status, so inactive rows with these names are removed
        // too.
        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Last Minute Risk Assessment',
                'app-Last Minute Risk Assessment'
            );
        ");
    }
}
