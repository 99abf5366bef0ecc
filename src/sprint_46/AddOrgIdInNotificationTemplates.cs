/*
 * Adds a nullable, indexed organisation_id column to notification_templates and records a fixed
 * MigrationId in the __notification_dispatcher_efmigrationshistory table; Down undoes the three
 * steps in reverse order.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260615200000)]
    public class AddOrgIdInNotificationTemplates : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `notification_templates` ADD `organisation_id` INT NULL;
        ");

            Execute.Sql(@"
            CREATE INDEX `IX_notification_templates_organisation_id`
                ON `notification_templates` (`organisation_id`);
        ");

            // The MigrationId inserted here must match the one deleted in Down, or rollback leaves
            // this history row behind.
            Execute.Sql(@"
            INSERT INTO `__notification_dispatcher_efmigrationshistory`
                (`MigrationId`, `ProductVersion`)
            VALUES ('20260615170148_AddOrgIdInTemplates', '9.0.3');
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"DELETE FROM `__notification_dispatcher_efmigrationshistory` WHERE
                `MigrationId` = '20260615170148_AddOrgIdInTemplates';");
            // The index is dropped before the column it covers.
            Execute.Sql(@"DROP INDEX `IX_notification_templates_organisation_id` ON `notification_templates`;");
            Execute.Sql(@"ALTER TABLE `notification_templates` DROP COLUMN `organisation_id`;
        ");
        }
    }
}
