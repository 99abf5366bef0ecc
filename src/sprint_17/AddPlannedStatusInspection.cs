/*
 * Seeds a Planned inspection status for each organisation whose status is 1; Down deletes Planned
 * statuses again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This insert a status `Planned` in inspection_status table
    /// This allows the organisation to carry out Inspection if this status is not available
    /// </summary>
    [Migration(250710182506)]
    public class AddPlannedStatusInspection : Migration
    {
        public override void Up()
        {
            // INSERT ... SELECT writes one row per matching organisation. For example, with three
            // active organisations and one inactive, three rows are added, each at position 5 and
            // attributed to user 1. Existing Planned rows are not checked, so an organisation that
            // already has one gets a second. Organisations added later get none from this
            // migration.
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
                    'Planned',
                    'Planned',
                    'Inspection is planned',
                    5,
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
            // The delete matches on name alone, across all organisations.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                
                DELETE FROM inspection_statuses
                WHERE name = 'Planned';
                
                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
