/*
 * Adds Assigned to the incident status enum on both incidents and incident_history, and adds a
 * nullable due_date on incidents.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250703101112)]
    public class UpdateIncidentStatusAndAddDueDate : Migration
    {
        public override void Up()
        {
            // MODIFY replaces the whole column definition, so the three existing values are
            // restated and Assigned is appended last.
            Execute.Sql(@"
            ALTER TABLE `incidents`
            MODIFY COLUMN `incident_status` ENUM('Open', 'Resolved', 'Closed', 'Assigned'),
            ADD COLUMN `due_date` DATETIME NULL;
        ");

            Execute.Sql(@"
            ALTER TABLE `incident_history`
            MODIFY COLUMN `incident_status` ENUM('Open', 'Resolved', 'Closed', 'Assigned');
        ");
        }

        public override void Down()
        {
            // For any row still set to Assigned, narrowing the enum fails under strict mode, or
            // blanks the value otherwise.
            Execute.Sql(@"
            ALTER TABLE `incidents`
            MODIFY COLUMN `incident_status` ENUM('Open', 'Resolved', 'Closed'),
            DROP COLUMN `due_date`;
        ");

            Execute.Sql(@"
            ALTER TABLE `incident_history`
            MODIFY COLUMN `incident_status` ENUM('Open', 'Resolved', 'Closed');
        ");
        }
    }
}
