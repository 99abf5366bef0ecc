/*
 * Adds created_source and acm_module_id to tasks and assigned_by and ticket_uid to ticket_tasks;
 * Down drops the same four columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This migration file is used to add new column created_source in tasks table
    /// and assigned_by column in ticket_tasks table for assignee task API
    /// </summary>
    [Migration(250722112301)]
    public class AddCreatedSourceAndAssignedByColumn : Migration
    {
        public override void Up()
        {
            // Existing tasks get created_source 'User' from the default. The other three columns
            // allow NULL, so existing rows hold NULL in them. AFTER places each column next to
            // category_id, task_id or ticket_id, which must already exist.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `tasks`
                ADD COLUMN `created_source` ENUM('User', 'System') NOT NULL DEFAULT 'User',
                ADD COLUMN `acm_module_id` INT(11) UNSIGNED AFTER `category_id`;

                ALTER TABLE `ticket_tasks`
                ADD COLUMN `assigned_by` INT(11) UNSIGNED AFTER `task_id`,
                ADD COLUMN `ticket_uid` VARCHAR(100) AFTER `ticket_id`;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            // Dropping the columns discards any values written to them since Up ran.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `tasks`
                DROP COLUMN `created_source`,
                DROP COLUMN `acm_module_id`;

                ALTER TABLE `ticket_tasks`
                DROP COLUMN `assigned_by`,
                DROP COLUMN `ticket_uid`;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
