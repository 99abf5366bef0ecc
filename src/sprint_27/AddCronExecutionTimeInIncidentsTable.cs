/*
 * Adds a nullable last_alert_sent_on datetime column to incident_management_incidents, so every
 * existing row starts at NULL; Down drops the column along with any values it holds.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_27
{
    [Migration(251030171501, TransactionBehavior.None)]
    public class AddCronExecutionTimeInIncidentsTable : Migration
    {
        public override void Up()
        {
            Alter.Table("incident_management_incidents")
                 .AddColumn("last_alert_sent_on").AsDateTime()
                 .Nullable();
        }

        public override void Down()
        {
            Delete.Column("last_alert_sent_on")
                  .FromTable("incident_management_incidents");
        }
    }
}
