/*
 * Drops resolved_on and resolved_by from safety_alerts. Down adds them back as nullable columns,
 * so values removed by Up are not restored.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260513120000)]
    public class RemoveResolvedColumnsFromSafetyAlerts : Migration
    {
        private const string TableName = "safety_alerts";

        public override void Up()
        {
            // SQL_SAFE_UPDATES is a MySQL session setting; it is turned off here and set to 1
            // afterwards, so the session ends with it on whatever its earlier value.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Delete.Column("resolved_on")
                .FromTable(TableName);

            Delete.Column("resolved_by")
                .FromTable(TableName);

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Alter.Table(TableName)
                .AddColumn("resolved_on")
                .AsDateTime()
                .Nullable();

            Alter.Table(TableName)
                .AddColumn("resolved_by")
                .AsInt32()
                .Nullable();

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
