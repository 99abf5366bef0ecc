/*
 * Adds an integer rank column to task_statuses just after name, and drops it and its values on
 * rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250722112302)]
public class AddRankColumnToTaskStatuses : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `task_statuses`
                ADD COLUMN `rank` INT(11) NOT NULL DEFAULT 1 AFTER `name`;

                SET SQL_SAFE_UPDATES = 1;
            ");
    }

    public override void Down()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `task_statuses`
                DROP COLUMN `rank`;

                SET SQL_SAFE_UPDATES = 1;
            ");
    }
}
