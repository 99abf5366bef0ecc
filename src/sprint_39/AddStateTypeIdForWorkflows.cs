/*
 * Adds a nullable integer state-type column to two workflow tables: complaint_state_type_id on
 * customer_complaints and alert_state_type_id on safety_alerts, using raw backtick-quoted MySQL.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    [Migration(260331110000)]
    public class AddStateTypeIdForWorkflows : Migration
    {
        public override void Up()
        {
            // Customer Complaints workflow state type mapping
            Execute.Sql(@"
            ALTER TABLE `customer_complaints` 
            ADD COLUMN `complaint_state_type_id` INT NULL;
        ");

            // Safety Alerts workflow state type mapping
            Execute.Sql(@"
            ALTER TABLE `safety_alerts` 
            ADD COLUMN `alert_state_type_id` INT NULL;
        ");
        }

        public override void Down()
        {
            // Drops the two columns in the reverse of the order Up added them; both are nullable
            // with no default, so any values stored in them are lost on rollback.
            Execute.Sql(@"
            ALTER TABLE `safety_alerts` 
            DROP COLUMN `alert_state_type_id`;
        ");

            Execute.Sql(@"
            ALTER TABLE `customer_complaints` 
            DROP COLUMN `complaint_state_type_id`;
        ");
        }
    }
}
