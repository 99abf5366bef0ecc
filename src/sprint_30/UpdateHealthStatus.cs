/*
 * Adds two health statuses, FIRReleased and then FinalReportReleased, to the end of the status
 * list of every organisation whose status is 1. Down removes both statuses by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251117132010)]
    public class UpdateHealthStatus : Migration
    {
        public override void Up()
        {
            // Each insert gives its row a position one past the organisation's highest existing
            // position, or 1 when the organisation has none. The second statement therefore sees
            // the first statement's row, so the order matters: an organisation with positions up
            // to 4 gets FIRReleased at 5 and then FinalReportReleased at 6. created_by,
            // modified_by and status are all set to 1.
            Execute.Sql(@"
            INSERT INTO health_organisation_statuses 
            (
                organisation_id, 
                name, 
                past_tense_name, 
                position, 
                created_on, 
                created_by,
                modified_by,
                status
            )
            SELECT 
                o.id,
                'FIRReleased',
                'FIR Released',
                COALESCE((
                    SELECT MAX(position)
                    FROM health_organisation_statuses hos
                    WHERE hos.organisation_id = o.id
                ), 0) + 1,
                UTC_TIMESTAMP(),
                1,
                1,
                1
            FROM organisations o
            WHERE o.status = 1;


            INSERT INTO health_organisation_statuses 
            (
                organisation_id, 
                name, 
                past_tense_name, 
                position, 
                created_on, 
                created_by,
                modified_by,
                status
            )
            SELECT 
                o.id,
                'FinalReportReleased',
                'Final Report Released',
                COALESCE((
                    SELECT MAX(position)
                    FROM health_organisation_statuses hos
                    WHERE hos.organisation_id = o.id
                ), 0) + 1,
                UTC_TIMESTAMP(),
                1,
                1,
                1
            FROM organisations o
            WHERE o.status = 1;
        ");
        }
        /// <summary>
        /// The delete matches by name alone, so it removes rows with either name from every
        /// organisation, whatever created them.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"DELETE FROM health_organisation_statuses WHERE name IN ('FIRReleased', 'FinalReportReleased');");
        }
    }
}
