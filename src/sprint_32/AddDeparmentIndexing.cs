/*
 * Adds two indexes that speed up department lookups; Down drops them by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_32
{
    [Migration(251208153500)]
    public class AddDeparmentIndexing : Migration
    {
        public override void Up()
        {
            // The column order lets one index serve lookups by user_id alone, by user_id and
            // status, or by all three columns.
            Execute.Sql(@"
                ALTER TABLE `user_departments`
                ADD INDEX `idx_ud_user_status_department` (`user_id`, `status`, `department_id`);
            ");

            Execute.Sql(@"
                ALTER TABLE `departments`
                ADD INDEX `idx_departments_status` (`status`);
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                    ALTER TABLE `user_departments` 
                    DROP INDEX `idx_ud_user_status_department`;");
            Execute.Sql(@"
                    ALTER TABLE `departments` 
                    DROP INDEX `idx_departments_status`;");
        }
    }
}
