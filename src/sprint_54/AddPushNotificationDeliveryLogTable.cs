/*
 * Creates push_notification_delivery_log, which holds a delivery status, a resolved flag and a
 * check counter for each user device and notification pair; rollback drops it. Migration
 * 260823224000 drops this table again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260805100000)]
    public class AddPushNotificationDeliveryLogTable : Migration
    {
        public override void Up()
        {
            // The NO ACTION foreign key stops a user_devices row from being deleted while log rows
            // point at it, and osmo_notification_id has no key at all. The (is_resolved,
            // created_on) index serves scans for unresolved rows in creation order. created_on has
            // no default, so every insert must supply it.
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

        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS push_notification_delivery_log;
        ");
        }
    }
}
