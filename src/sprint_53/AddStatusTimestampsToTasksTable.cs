/*
 * Adds four nullable DATETIME columns to the tasks table and fills closable_status_on from the
 * existing resolved_on column. Down drops all four columns again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    [Migration(260730110000)]
    public class AddStatusTimestampsToTasksTable : Migration
    {
        private const string TasksTableName = "tasks";
        private const string AssignedOnColumnName = "assigned_on";
        private const string ValidatedOnColumnName = "validated_on";
        private const string ClosedOnColumnName = "closed_on";
        private const string ClosableStatusOnColumnName = "closable_status_on";

        public override void Up()
        {
            Alter.Table(TasksTableName).AddColumn(AssignedOnColumnName).AsDateTime().Nullable();
            Alter.Table(TasksTableName).AddColumn(ValidatedOnColumnName).AsDateTime().Nullable();
            Alter.Table(TasksTableName).AddColumn(ClosedOnColumnName).AsDateTime().Nullable();
            Alter.Table(TasksTableName).AddColumn(ClosableStatusOnColumnName).AsDateTime().Nullable();
            // FluentMigrator runs the expressions in the order they are declared, so this copy
            // runs after the column has been added. Rows whose resolved_on is NULL stay NULL.
            // Rolling back discards the copied values and leaves resolved_on untouched.
            Execute.Sql("UPDATE tasks SET closable_status_on = resolved_on;");
        }

        public override void Down()
        {
            Delete.Column(AssignedOnColumnName).FromTable(TasksTableName);
            Delete.Column(ValidatedOnColumnName).FromTable(TasksTableName);
            Delete.Column(ClosedOnColumnName).FromTable(TasksTableName);
            Delete.Column(ClosableStatusOnColumnName).FromTable(TasksTableName);
        }
    }
}
