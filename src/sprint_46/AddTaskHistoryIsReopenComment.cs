using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    /// <summary>
    /// Adds an is_reopen_comment flag to task_history. It is true only on the standalone
    /// "comment added while reopening a task" activity row, so reopen comments can be
    /// selected independently of other activity-wrapped comments.
    /// </summary>
    [Migration(260615130000)]
    public class AddTaskHistoryIsReopenComment : Migration
    {
        public override void Up()
        {
            // Both the table and the column are checked, so Up and Down are no-ops on databases
            // without task_history or in an already migrated state. The false default gives
            // existing rows false.
            if (Schema.Table("task_history").Exists() &&
                !Schema.Table("task_history").Column("is_reopen_comment").Exists())
            {
                Alter.Table("task_history").AddColumn("is_reopen_comment").AsBoolean().WithDefaultValue(false);
            }
        }

        public override void Down()
        {
            if (Schema.Table("task_history").Exists() &&
                Schema.Table("task_history").Column("is_reopen_comment").Exists())
            {
                Delete.Column("is_reopen_comment").FromTable("task_history");
            }
        }
    }
}
