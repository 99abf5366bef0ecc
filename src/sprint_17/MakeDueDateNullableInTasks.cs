using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250711191002)]
    public class MakeDueDateNullableInTasks : Migration
    {
        /// <summary>
        /// This migration makes the `due_date` column in the `tasks` table nullable to allow permit flow process
        /// </summary>
        public override void Up()
        {
            // Tasks can then be saved without a due date. Existing values stay as they are.
            Alter.Column("due_date")
                .OnTable("tasks")
                .AsDateTime()
                .Nullable();
        }

        /// <summary>
        /// Making the column NOT NULL again fails while any task still has a null due date, so
        /// those rows must be filled or removed first.
        /// </summary>
        public override void Down()
        {
            Alter.Column("due_date")
                .OnTable("tasks")
                .AsDateTime()
                .NotNullable();
        }
    }
}
