/*
 * Creates notification_queue, a table of pending notification events. Each row holds a topic, an
 * optional event name, the event payload as text and the time it is due. Processing state is kept
 * in queue_status, retry_count, last_error and processed_on. Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_51
{
    [Migration(260720221500)]
    public class AddNotificationQueueTable : Migration
    {
        public override void Up()
        {
            // org_id is nullable, so an event need not belong to an organisation; the foreign key
            // is checked only when org_id is set. New rows default to queue_status 1 and
            // retry_count 0. scheduled_for has no default, so every insert must supply it. The
            // (queue_status, scheduled_for) index serves lookups of rows in one status filtered or
            // ordered by due time.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS notification_queue (
                id BIGINT NOT NULL AUTO_INCREMENT,
                org_id INT UNSIGNED NULL,
                topic_name VARCHAR(255) NOT NULL,
                event_name VARCHAR(255) NULL,
                event_json LONGTEXT NOT NULL,

                scheduled_for DATETIME NOT NULL,
                processed_on DATETIME NULL,

                queue_status TINYINT NOT NULL DEFAULT 1,
                retry_count INT NOT NULL DEFAULT 0,
                last_error TEXT NULL,

                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT 1,

                PRIMARY KEY (id),

                INDEX idx_notification_queue_org_id (org_id),
                INDEX idx_notification_queue_queue_status (queue_status),
                INDEX idx_notification_queue_schedule (queue_status, scheduled_for),

                CONSTRAINT fk_notification_queue_org_id
                    FOREIGN KEY (org_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS notification_queue;");
        }
    }
}
