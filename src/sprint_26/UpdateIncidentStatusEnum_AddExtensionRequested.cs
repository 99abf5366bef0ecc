/*
 * Allows 'ExtensionRequested' as an incidents.incident_status value by redefining the ENUM as the
 * previous six values plus the new one, still NOT NULL.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251021181600)]
    public class UpdateIncidentStatusEnum_AddExtensionRequested : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE incidents 
                MODIFY COLUMN incident_status 
                ENUM('Open', 'Resolved', 'Closed', 'Assigned', 'Rejected', 'Validated', 'ExtensionRequested') 
                NOT NULL;
            ");
        }

        /// <summary>
        /// Rows holding 'ExtensionRequested' must be changed before Down runs, because that value
        /// drops out of the allowed list.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE incidents 
                MODIFY COLUMN incident_status 
                ENUM('Open', 'Resolved', 'Closed', 'Assigned', 'Rejected', 'Validated') 
                NOT NULL;
            ");
        }
    }
}
