/*
 * Drops push_notification_delivery_log and, on rollback, recreates it with the same definition
 * that migration 260805100000 used.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_56
{
    [Migration(260823224000)]
    public class DropPushNotificationDeliveryLogTable : Migration
    {
        /// <summary>
        /// This version sorts just before 260823224100, so the table and its NO ACTION foreign key
        /// to user_devices are gone before that migration deletes duplicate user_devices rows.
        /// Without this, any duplicate row still referenced here would block that delete.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS push_notification_delivery_log;
        ");
        }

        public override void Down()
        {
            // IF NOT EXISTS leaves any existing table as it is, and the recreated table starts
            // empty.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS push_notification_delivery_log (
                id INT(10) UNSIGNED NOT NULL AUTO_INCREMENT,

                user_device_id INT(10) UNSIGNED NOT NULL,
                osmo_notification_id INT(10) UNSIGNED NOT NULL,

                delivery_status TINYINT NOT NULL DEFAULT 1,
                is_resolved TINYINT(1) NOT NULL DEFAULT 0,
                check_count INT NOT NULL DEFAULT 0,

                created_on DATETIME NOT NULL,
                modified_on DATETIME NULL,

                PRIMARY KEY (id),

                INDEX idx_push_notification_delivery_log_unresolved (is_resolved, created_on),

                CONSTRAINT fk_push_notification_delivery_log_user_device_id
                    FOREIGN KEY (user_device_id)
                    REFERENCES user_devices (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
        ");
        }
    }
}
