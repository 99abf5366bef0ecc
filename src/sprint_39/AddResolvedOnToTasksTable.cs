using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    // Title: Sprint_39 Milestone 3 - Add resolved_on to tasks table
    // Description: Adds nullable resolved_on datetime column to tasks for tracking when tasks are resolved.
    // Created By: AI
    // DbChange/Non-DbChange: DbChange
    [Migration(260402120000)]
    public class AddResolvedOnToTasksTable: Migration
    {
        private const string TasksTableName = "tasks";
        private const string ResolvedOnColumnName = "resolved_on";

        /// <summary>
        /// The column is nullable so existing rows need no backfill, and a null means no resolution
        /// time has been recorded for that task.
        /// </summary>
        public override void Up()
        {
            Alter.Table(TasksTableName)
                .AddColumn(ResolvedOnColumnName)
                .AsDateTime()
                .Nullable();
        }

        /// <summary>
        /// Dropping the column discards every recorded resolution time, and re-running Up cannot
        /// restore them.
        /// </summary>
        public override void Down()
        {
            Delete.Column(ResolvedOnColumnName).FromTable(TasksTableName);
        }
    }
}
