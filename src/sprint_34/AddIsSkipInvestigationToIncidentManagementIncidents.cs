/*
 * Adds a NOT NULL boolean is_skip_investigation to incident_management_incidents. Its default of
 * false gives existing rows a value. Up and Down each check for the column first, so each runs
 * without error whether or not the column is already there.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(260104161210)]
    public sealed class AddIsSkipInvestigationToIncidentManagementIncidents : Migration
    {
        private const string TableName = "incident_management_incidents";
        private const string ColumnName = "is_skip_investigation";

        public override void Up()
        {
            if (!Schema.Table(TableName).Column(ColumnName).Exists())
            {
                Alter.Table(TableName)
                    .AddColumn(ColumnName)
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false);
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Column(ColumnName).Exists())
            {
                Delete.Column(ColumnName)
                    .FromTable(TableName);
            }
        }
    }
}
