/*
 * Adds two composite indexes in Up and drops them by name in Down. Each index leads with
 * incident_id, so MySQL can use it for lookups on incident_id alone or on incident_id together
 * with the second column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260211111300)]
    public class AddIndexesforIncidentsRelatedTables : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
        CREATE INDEX idx_incident_assignees_incident_status 
        ON incident_assignees(incident_id, status);
    ");

            Execute.Sql(@"
        CREATE INDEX idx_incident_history_incident_created 
        ON incident_history(incident_id, created);
    ");
        }

        public override void Down()
        {
            // Down expects both indexes to exist, as Up leaves them.
            Execute.Sql(@"
        DROP INDEX idx_incident_assignees_incident_status 
        ON incident_assignees;
    ");

            Execute.Sql(@"
        DROP INDEX idx_incident_history_incident_created 
        ON incident_history;
    ");
        }
    }
}
