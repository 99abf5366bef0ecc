/*
 * Adds a nullable LONGTEXT column, list_page_checks, to fourteen checks tables and makes
 * safety_alerts.alert_timestamp a nullable DATETIME. Down drops the fourteen columns in the
 * reverse of the order Up added them and leaves alert_timestamp as Up set it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43;

[Migration(260521100000)]
public class AddListPageChecksToWorkflowChecksTables : Migration
{
    public override void Up()
    {
        // The column is nullable with no default, so rows already in each table hold NULL and no
        // backfill is needed. AsCustom passes the LONGTEXT type name to the database as written.
        Alter.Table("work_permit_checks_v2")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("inspection_checks_v2")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("audit_checks_v2")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("health_checks_v2")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("hira_checks_v2")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("safety_kaizen_v2_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("pmc_checks_v2")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("breakdown_maintenance_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("preventive_maintenance_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("pre_startup_safety_review_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("fir_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("investigation_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("safety_alert_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        Alter.Table("action_tracker_checks")
            .AddColumn("list_page_checks").AsCustom("LONGTEXT").Nullable();

        // AlterColumn restates the whole column definition, so afterwards the column is DATETIME
        // and accepts NULL, whatever its earlier type or nullability.
        Alter.Table("safety_alerts")
            .AlterColumn("alert_timestamp").AsDateTime().Nullable();
    }

    public override void Down()
    {
        // Each Delete.Column removes the column together with its data, so any list_page_checks
        // values written after Up are lost when this runs.
        Delete.Column("list_page_checks").FromTable("action_tracker_checks");
        Delete.Column("list_page_checks").FromTable("safety_alert_checks");
        Delete.Column("list_page_checks").FromTable("investigation_checks");
        Delete.Column("list_page_checks").FromTable("fir_checks");
        Delete.Column("list_page_checks").FromTable("pre_startup_safety_review_checks");
        Delete.Column("list_page_checks").FromTable("preventive_maintenance_checks");
        Delete.Column("list_page_checks").FromTable("breakdown_maintenance_checks");
        Delete.Column("list_page_checks").FromTable("pmc_checks_v2");
        Delete.Column("list_page_checks").FromTable("safety_kaizen_v2_checks");
        Delete.Column("list_page_checks").FromTable("hira_checks_v2");
        Delete.Column("list_page_checks").FromTable("health_checks_v2");
        Delete.Column("list_page_checks").FromTable("audit_checks_v2");
        Delete.Column("list_page_checks").FromTable("inspection_checks_v2");
        Delete.Column("list_page_checks").FromTable("work_permit_checks_v2");
    }
}
