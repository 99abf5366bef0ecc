using System.Data;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_38
{
    // Title: Add parent_task_id to tasks table
    // Description: Adds a nullable parent_task_id column (FK to tasks.id) to support child (split) tasks.
    // Created By: AI
    // DbChange/Non-DbChange: DbChange
    [Migration(260324172500)]
    public class AddParentTaskIdToTasks: Migration
    {
        /// <summary>
        /// A task may point to its parent task through the nullable parent_task_id. A null value
        /// marks a top-level task.
        /// </summary>
        public override void Up()
        {
            Alter.Table("tasks")
                .AddColumn("parent_task_id").AsInt32().Nullable();

            Create.Index("idx_tasks_parent_task_id")
                .OnTable("tasks")
                .OnColumn("parent_task_id").Ascending();

            // With Rule.None, the foreign key refuses to delete or re-key a parent task while
            // child tasks still reference it.
            Create.ForeignKey("fk_tasks_parent_task_id")
                .FromTable("tasks").ForeignColumn("parent_task_id")
                .ToTable("tasks").PrimaryColumn("id")
                .OnDelete(Rule.None)
                .OnUpdate(Rule.None);
        }

        /// <summary>
        /// The foreign key must be dropped before the index and the column, because MySQL does not
        /// allow removing the index or column that a foreign key still uses.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey("fk_tasks_parent_task_id").OnTable("tasks");
            Delete.Index("idx_tasks_parent_task_id").OnTable("tasks");
            Delete.Column("parent_task_id").FromTable("tasks");
        }
    }
}
