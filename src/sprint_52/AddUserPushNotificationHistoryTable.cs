/*
 * Creates a per-user history table for push notifications and drops it on rollback. Each row holds
 * one notification's title, message, module and optional reference id for one user, with a read
 * flag that starts at 0.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_52
{
    [Migration(260727182500)]
    public class AddUserPushNotificationHistoryTable : Migration
    {
        /// <summary>
        /// Every secondary index leads with user_id, so per-user queries ordered by creation time
        /// or filtered by read flag or module can use them. created_on and created_by have no
        /// default, so each insert must supply them.
        /// </summary>
        public override void Up()
        {
            // The foreign key uses NO ACTION, so deleting a user who still has history rows here
            // is rejected.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS user_push_notification_history (
                id BIGINT NOT NULL AUTO_INCREMENT,

                user_id INT UNSIGNED NOT NULL,

                title VARCHAR(255) NOT NULL,
                message VARCHAR(255) NOT NULL,
                module_id INT UNSIGNED NOT NULL,
                reference_id INT UNSIGNED NULL,
                notification_type VARCHAR(255) NOT NULL,

                is_read TINYINT(1) NOT NULL DEFAULT 0,

                created_on DATETIME NOT NULL,
                modified_on DATETIME NULL,
                created_by INT NOT NULL,
                modified_by INT NULL,
                status TINYINT NOT NULL DEFAULT 1,

                PRIMARY KEY (id),

                INDEX idx_user_push_notification_history_user_created (user_id, created_on),
                INDEX idx_user_push_notification_history_user_read (user_id, is_read),
                INDEX idx_user_push_notification_history_user_module (user_id, module_id),

                CONSTRAINT fk_user_push_notification_history_user_id
                    FOREIGN KEY (user_id)
                    REFERENCES users (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
        ");
        }

        /// <summary>
        /// Dropping the table removes the stored history together with its foreign key.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS user_push_notification_history;
        ");
        }
    }
}
