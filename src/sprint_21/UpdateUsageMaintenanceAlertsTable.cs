/*
 * Adds an alert_status column to usage_maintenance_alerts and lets alerts exist without a usage
 * maintenance id or module id; Down drops the column and restores NOT NULL on both ids.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250902192400, TransactionBehavior.Default)]
    public class UpdateUsageMaintenanceAlertsTable : Migration
    {
        public override void Up()
        {
            // Because the column is NOT NULL with a default of 1, existing rows receive 1.
            Alter.Table("usage_maintenance_alerts")
                .AddColumn("alert_status").AsByte().NotNullable().WithDefaultValue(1);

            Alter.Table("usage_maintenance_alerts")
                .AlterColumn("usage_maintenance_id").AsInt32().Nullable();

            Alter.Table("usage_maintenance_alerts")
                .AlterColumn("acm_module_id").AsInt32().Nullable();
        }

        public override void Down()
        {
            Delete.Column("alert_status")
                .FromTable("usage_maintenance_alerts");

            // Restoring NOT NULL conflicts with any row that holds NULL in these columns.
            Alter.Table("usage_maintenance_alerts")
                .AlterColumn("usage_maintenance_id").AsInt32().NotNullable();

            Alter.Table("usage_maintenance_alerts")
                .AlterColumn("acm_module_id").AsInt32().NotNullable();
        }
    }
}
