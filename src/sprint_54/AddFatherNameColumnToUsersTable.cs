/*
 * Adds a nullable father_name column of up to 100 characters to users, placed after last_name, so
 * existing rows hold NULL; rollback drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260806120000)]
    public class AddFatherNameColumnToUsersTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `users`
            ADD COLUMN `father_name` VARCHAR(100) NULL DEFAULT NULL AFTER `last_name`;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `users`
            DROP COLUMN `father_name`;
        ");
        }
    }
}
