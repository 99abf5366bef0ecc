/*
 * Creates dashboard_checks, a child of dashboards and organisations that holds a nullable LONGTEXT
 * checks value per row, with an index and a foreign key on each parent column. Its version number
 * is higher than CreateDashboardsTable's, so FluentMigrator runs it afterwards and the dashboards
 * table exists when FK_dashboard_checks_dashboards is added.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260420260002)]
    public class CreateDashboardChecksTable : Migration
    {
        private const string TableName = "dashboard_checks";
        private const string IntUnsigned = "INT UNSIGNED";

        public override void Up()
        {
            // created_by and modified_by are nullable here. status defaults to 1, and MySQL
            // refreshes modified_on each time the row is updated.
            Create.Table(TableName)
                .WithColumn("id").AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn("dashboard_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("organisation_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("status").AsByte().WithDefaultValue(1);

            // The indexes are created before the foreign keys so that MySQL can use them to back
            // the constraints instead of adding indexes of its own.
            Create.Index("IX_dashboard_checks_dashboard_id")
                .OnTable(TableName)
                .OnColumn("dashboard_id").Ascending();

            Create.Index("IX_dashboard_checks_organisation_id")
                .OnTable(TableName)
                .OnColumn("organisation_id").Ascending();

            Create.ForeignKey("FK_dashboard_checks_dashboards")
                .FromTable(TableName).ForeignColumn("dashboard_id")
                .ToTable("dashboards").PrimaryColumn("id");

            Create.ForeignKey("FK_dashboard_checks_organisations")
                .FromTable(TableName).ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign keys are removed before their indexes because MySQL will not drop an
            // index that a foreign key still needs.
            Delete.ForeignKey("FK_dashboard_checks_dashboards").OnTable(TableName);
            Delete.ForeignKey("FK_dashboard_checks_organisations").OnTable(TableName);
            Delete.Index("IX_dashboard_checks_dashboard_id").OnTable(TableName);
            Delete.Index("IX_dashboard_checks_organisation_id").OnTable(TableName);
            Delete.Table(TableName);
        }
    }
}
