/*
 * Adds a nullable past_tense_name column to task_statuses and fills it from each row's name, so
 * every existing status starts with its present-tense name as its past-tense one. Down drops the
 * column and its values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250826132510)]
    public class AddTaskPastNameStatus : Migration
    {
        public override void Up()
        {
            Alter.Table("task_statuses")
                .AddColumn("past_tense_name").AsString(100).Nullable();
            
            // MySQL safe-update mode rejects an UPDATE with no key-based WHERE, so it is turned
            // off only for this full-table copy and then turned back on.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                UPDATE task_statuses SET past_tense_name = name;
                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            Delete.Column("past_tense_name").FromTable("task_statuses");
        }
    }
}
