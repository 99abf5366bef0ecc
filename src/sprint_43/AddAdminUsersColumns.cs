/*
 * Adds contact and audit columns to dashboard_users and an index on the new created_on column;
 * Down removes the index and then the columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260515141513)]
    public class AddAdminUsersColumns : Migration
    {
        public override void Up()
        {
            // Each AFTER names a column added earlier in this same statement, so the clauses must
            // keep this order. Existing rows get NULL in the four nullable columns, and the time
            // of the ALTER in created_on and modified_on.
            Execute.Sql(@"
            ALTER TABLE `dashboard_users`
            ADD COLUMN `country_code` VARCHAR(10) NULL AFTER `name`,
            ADD COLUMN `mobile_number` VARCHAR(20) NULL AFTER `country_code`,
            ADD COLUMN `created_by` INT NULL AFTER `mobile_number`,
            ADD COLUMN `modified_by` INT NULL AFTER `created_by`,
            ADD COLUMN `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER `modified_by`,
            ADD COLUMN `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER `created_on`;
        ");

            Execute.Sql(@"
            CREATE INDEX `idx_dashboard_users_created_on`
            ON `dashboard_users` (`created_on`);
        ");
        }

        public override void Down()
        {
            // The index is dropped first because it is built on created_on, which the next
            // statement removes.
            Execute.Sql(@"
            DROP INDEX `idx_dashboard_users_created_on`
            ON `dashboard_users`;
        ");

            Execute.Sql(@"
            ALTER TABLE `dashboard_users`
            DROP COLUMN `country_code`,
            DROP COLUMN `mobile_number`,
            DROP COLUMN `created_by`,
            DROP COLUMN `modified_by`,
            DROP COLUMN `created_on`,
            DROP COLUMN `modified_on`;
        ");
        }


    }
}
