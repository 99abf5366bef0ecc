/*
 * Adds three columns to usage_maintenance: two nullable DECIMAL(10,2) values and a non-null
 * is_reminder_alert_sent flag. Down drops the same three columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251124171000, TransactionBehavior.None)]
    public class AddUsageMaintenanceServiceConfiguration : Migration
    {
        public override void Up()
        {
            // The false default fills the new non-null flag on rows that already exist, so the
            // ALTER succeeds on a populated table.
            Alter.Table("usage_maintenance")
               .AddColumn("last_serviced_at").AsDecimal(10, 2).Nullable()
               .AddColumn("reminder_alert_before").AsDecimal(10, 2).Nullable()
               .AddColumn("is_reminder_alert_sent").AsBoolean().NotNullable().WithDefaultValue(false);
        }
        public override void Down()
        {
            Delete.Column("last_serviced_at").FromTable("usage_maintenance");
            Delete.Column("reminder_alert_before").FromTable("usage_maintenance");
            Delete.Column("is_reminder_alert_sent").FromTable("usage_maintenance");
        }
    }
}
