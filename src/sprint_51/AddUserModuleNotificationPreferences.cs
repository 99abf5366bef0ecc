/*
 * Creates user_module_notification_preferences, with one row per user and module and an
 * is_notification_allowed flag that defaults to 1; Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_51
{
    [Migration(26072172150)]
    public class AddUserModuleNotificationPreferences : Migration
    {
        public override void Up()
        {
            // The unique key (user_id, acm_module_id) leaves out org_id, so a user has at most one
            // preference row per module across all organisations. No foreign keys are declared, so
            // the user, organisation and module ids are not checked. modified_by may be NULL, but
            // created_by may not.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS `user_module_notification_preferences` (
              `id` INT(11) auto_increment,
              `user_id` INT(10) UNSIGNED NOT NULL,
              `org_id` INT(11) NOT NULL,
              `acm_module_id` INT(11) NOT NULL,
              `is_notification_allowed` TINYINT(1) NOT NULL DEFAULT 1,
              `created_on` datetime NOT NULL DEFAULT current_timestamp(),
              `modified_on` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
              `created_by` int(10) unsigned NOT NULL,
              `modified_by` int(10) unsigned DEFAULT NULL,
              `status` tinyint(1) NOT NULL DEFAULT 1,
              PRIMARY KEY (`id`),
              UNIQUE KEY `uq_user_module` (`user_id`, `acm_module_id`),
              INDEX `idx_org_id` (`org_id`),
              INDEX `idx_user_id` (`user_id`)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS user_module_notification_preferences;");
        }
    }
}
