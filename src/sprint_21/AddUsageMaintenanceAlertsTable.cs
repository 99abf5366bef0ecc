/*
 * Creates the table that records usage-based maintenance alerts, together with one single-column
 * index per lookup column. Its version number is lower than the other two migrations shown, so
 * FluentMigrator applies it before them. Down drops the table, and its indexes go with it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21;

[Migration(250823013000)]
public class AddUsageMaintenanceAlertsTable : Migration
{
    public override void Up()
    {
        // The *_id columns are plain integers, with no foreign key constraints declared here.
        // usage_value is DECIMAL(10,2), which holds values up to 99,999,999.99. created_on and
        // modified_on default to the database's current time, and status defaults to 1 when an
        // insert omits it.
        Create.Table("usage_maintenance_alerts")
            .WithColumn("id").AsInt32().PrimaryKey().Identity().NotNullable()
            .WithColumn("organisation_id").AsInt32().NotNullable()
            .WithColumn("asset_id").AsInt32().NotNullable()
            .WithColumn("usage_maintenance_id").AsInt32().NotNullable()
            .WithColumn("acm_module_id").AsInt32().NotNullable()
            .WithColumn("usage_value").AsDecimal(10, 2).NotNullable()
            .WithColumn("unit_id").AsInt32().NotNullable()
            .WithColumn("alert_time").AsDateTime().NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

        // Each index covers exactly one column, so a filter on organisation_id plus alert_time can
        // use only one of these indexes per lookup, not a combined one.
        Create.Index("maintenance_alerts_organisation_id_IDX")
            .OnTable("usage_maintenance_alerts")
            .OnColumn("organisation_id");

        Create.Index("maintenance_alerts_alert_time_IDX")
            .OnTable("usage_maintenance_alerts")
            .OnColumn("alert_time");

        Create.Index("maintenance_alerts_asset_id_IDX")
            .OnTable("usage_maintenance_alerts")
            .OnColumn("asset_id");

        Create.Index("maintenance_alerts_usage_maintenance_id_IDX")
            .OnTable("usage_maintenance_alerts")
            .OnColumn("usage_maintenance_id");

        Create.Index("maintenance_alerts_acm_module_id_IDX")
            .OnTable("usage_maintenance_alerts")
            .OnColumn("acm_module_id");

        Create.Index("maintenance_alerts_unit_id_IDX")
            .OnTable("usage_maintenance_alerts")
            .OnColumn("unit_id");
    }

    public override void Down()
    {
        Delete.Table("usage_maintenance_alerts");
    }
}
