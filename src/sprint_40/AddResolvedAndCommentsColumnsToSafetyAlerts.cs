/*
 * Adds nullable resolved_on and resolved_by columns to safety_alerts, so existing rows hold NULL
 * in both; Down drops both columns again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260421140000)]
    public class AddResolvedAndCommentsColumnsToSafetyAlerts : Migration
    {
        private const string TableName = "safety_alerts";

        public override void Up()
        {
            Alter.Table(TableName).AddColumn("resolved_on").AsDateTime().Nullable()
                      .AddColumn("resolved_by").AsInt32().Nullable();
        }

        public override void Down()
        {
            Delete.Column("resolved_on").FromTable(TableName);
            Delete.Column("resolved_by").FromTable(TableName);
        }
    }
}
