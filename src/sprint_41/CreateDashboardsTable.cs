/*
 * Creates the dashboards table, keyed per organisation, with an index and a foreign key on
 * organisation_id. Down reverses this by removing the foreign key, then the index, then the table.
 * CreateDashboardChecksTable references dashboards.id, so this migration carries the lower version
 * number and runs first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260420260001)]
    public class CreateDashboardsTable : Migration
    {
        private const string TableName = "dashboards";
        private const string IntUnsigned = "INT UNSIGNED";
        private const int MaxNameLength = 255;

        public override void Up()
        {
            // name is required and capped at MaxNameLength characters. status defaults to 1, and
            // MySQL refreshes modified_on each time the row is updated.
            Create.Table(TableName)
                .WithColumn("id").AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("name").AsString(MaxNameLength).NotNullable()
                .WithColumn("created_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("status").AsByte().WithDefaultValue(1);

            Create.Index("IX_dashboards_organisation_id")
                .OnTable(TableName)
                .OnColumn("organisation_id").Ascending();

            Create.ForeignKey("FK_dashboards_organisations")
                .FromTable(TableName).ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("FK_dashboards_organisations").OnTable(TableName);
            Delete.Index("IX_dashboards_organisation_id").OnTable(TableName);
            Delete.Table(TableName);
        }
    }
}
