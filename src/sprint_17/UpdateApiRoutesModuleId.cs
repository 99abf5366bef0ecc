/*
 * Sets module_id to 6 for the api_routes row of the PtwCompany user route, and Down puts it back
 * to 14.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(20250711140000)]
    public class UpdateApiRoutesModuleId : Migration
    {
        public override void Up()
        {
            // The braces are literal route text, not placeholders; LIMIT 1 updates at most one
            // matching row.
            Execute.Sql(@"
            UPDATE api_routes
            SET module_id = 6
            WHERE api = 'Organisations/{orgId}/User/{userId}/PtwCompany'
            LIMIT 1;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            UPDATE api_routes
            SET module_id = 14
            WHERE api = 'Organisations/{orgId}/User/{userId}/PtwCompany'
            LIMIT 1;
        ");
        }
    }
}
