/*
 * Creates the admin_user_organisations table, which links dashboard users to organisation ids and
 * carries audit columns and a status flag. Rollback drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260806130000)]
    public class AddAdminUserOrganisationsTable : Migration
    {
        public override void Up()
        {
            // Only user_id has a foreign key, so deleting or renumbering a dashboard_users row
            // cascades to its links here. organisation_id is indexed but not checked against any
            // table. No unique key covers a user and organisation pair, so the same pair can be
            // stored twice. modified_on refreshes itself on every update.
            Execute.Sql(@"
        CREATE TABLE IF NOT EXISTS `admin_user_organisations` (
            `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
            `user_id` INT NOT NULL,
            `organisation_id` INT NOT NULL,

            `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
            `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
                ON UPDATE CURRENT_TIMESTAMP,

            `created_by` INT NOT NULL,
            `modified_by` INT NOT NULL,

            `status` TINYINT(1) NOT NULL DEFAULT 1,

            PRIMARY KEY (`id`),

            CONSTRAINT `fk_admin_user_org_user_id`
                FOREIGN KEY (`user_id`)
                REFERENCES `dashboard_users`(`user_id`)
                ON DELETE CASCADE
                ON UPDATE CASCADE,

            INDEX `idx_admin_user_org_user_id` (`user_id`),
            INDEX `idx_admin_user_org_org_id` (`organisation_id`),
            INDEX `idx_admin_user_org_created_on` (`created_on`),
            INDEX `idx_admin_user_org_modified_on` (`modified_on`),
            INDEX `idx_admin_user_org_status` (`status`)
        );
        ");
        }

        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS `admin_user_organisations`;");
        }
    }
}
