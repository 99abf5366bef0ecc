/*
 * Gives each organisation whose status is 1 its own inspection status named Draft, at position 6,
 * and removes it again on rollback. Up copies one row per such organisation from organisations
 * into inspection_statuses, while Down deletes by name alone.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250723130806)]
public class AddDraftStatusInspection : Migration
{
    public override void Up()
    {
        // Audit columns get user 1 and the current time, so three organisations with status 1
        // would yield three new rows, and other organisations get none.
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                
                INSERT INTO inspection_statuses (
                    organisation_id,
                    name,
                    past_tense_name,
                    status_description,
                    position,
                    created_on,
                    modified_on,
                    created_by,
                    modified_by,
                    status
                )
                SELECT
                    o.id,
                    'Draft',
                    'Draft',
                    'Inspection in draft',
                    6,
                    NOW(),
                    NOW(),
                    1,
                    1,
                    1
                FROM organisations o
                WHERE o.status = 1;
                
                SET SQL_SAFE_UPDATES = 1;
            ");
    }

    public override void Down()
    {
        // This matches every row named Draft, whatever its organisation or origin; safe updates
        // mode is switched off around the DELETE because it filters on name rather than a key,
        // then set to 1 afterwards.
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                
                DELETE FROM inspection_statuses
                WHERE name = 'Draft';
                
                SET SQL_SAFE_UPDATES = 1;
            ");
    }
}
