/*
 * Drops six columns from health_requests_v2. Down re-adds them with their types and nullability,
 * but their old values are lost.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260513140000)]
    public class RemoveStaticColumnsFromHealthV2 : Migration
    {
        private const string TableName = "health_requests_v2";

        public override void Up()
        {
            Delete.Column("description").FromTable(TableName);
            Delete.Column("reported_by").FromTable(TableName);
            Delete.Column("incident_date").FromTable(TableName);
            Delete.Column("due_date").FromTable(TableName);
            Delete.Column("patient_type").FromTable(TableName);
            Delete.Column("patient_id").FromTable(TableName);
        }

        public override void Down()
        {
            // Without AFTER, MySQL appends each re-added column at the end of the table rather
            // than in its former position.
            Alter.Table(TableName).AddColumn("description").AsCustom("TEXT").Nullable();
            // A NOT NULL column added to a table that has rows needs a default, so existing rows
            // get 0 for reported_by and the current date and time for incident_date.
            Alter.Table(TableName).AddColumn("reported_by").AsInt32().NotNullable().WithDefaultValue(0);
            Alter.Table(TableName).AddColumn("incident_date").AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime);
            Alter.Table(TableName).AddColumn("due_date").AsDateTime().Nullable();
            Alter.Table(TableName).AddColumn("patient_type").AsInt32().Nullable();
            Alter.Table(TableName).AddColumn("patient_id").AsInt32().Nullable();
        }
    }
}
