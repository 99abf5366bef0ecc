/*
 * Makes tasks.task_title nullable in Up and required again in Down, using raw SQL that keeps the
 * column as VARCHAR(255).
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18
{
    [Migration(250727170809)]
    public class _250727170809_ChangeTaskTitleToNullableInTaskTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE tasks
                MODIFY COLUMN task_title VARCHAR(255) NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            // MySQL in strict mode rejects this change while any task_title is NULL, so such rows
            // need a title first.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE tasks
                MODIFY COLUMN task_title VARCHAR(255) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
