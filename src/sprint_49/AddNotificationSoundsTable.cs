/*
 * Creates the notification_sounds lookup table and seeds it with ten sounds, each pairing a name
 * with a .wav file name and a channel_type string; Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(2607091600000)]
    public class AddNotificationSoundsTable : Migration
    {
        public override void Up()
        {
            // The table is dropped first so Up also runs when notification_sounds already exists,
            // though any rows it held are lost. Only name, file_name and channel_type are
            // inserted, so id, the timestamps and status = 1 come from column defaults, and ids
            // follow insertion order on the fresh counter: 'notify' gets 1 and 'default' gets 10.
            // Every channel_type but the last starts with notif-sound-; the 'default' row's
            // channel_type is just 'default'.
            Execute.Sql(@"
            DROP TABLE IF EXISTS `notification_sounds`;

            CREATE TABLE `notification_sounds` (
                `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
                `name` VARCHAR(100) NOT NULL,
                `file_name` VARCHAR(100) NULL DEFAULT NULL,
                `channel_type` VARCHAR(100) NULL DEFAULT NULL,
                `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                `created_by` INT(10) UNSIGNED NULL,
                `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                `modified_by` INT(10) UNSIGNED NULL,
                `status` TINYINT(1) NOT NULL DEFAULT 1
            );

            INSERT INTO notification_sounds
            (name, file_name, channel_type)
            VALUES
            ('notify',     'notify.wav',     'notif-sound-notify'),
            ('attention',  'attention.wav',  'notif-sound-attention'),
            ('soft_alert', 'soft_alert.wav', 'notif-sound-soft-alert'),
            ('alert_1',    'alert_1.wav',    'notif-sound-alert-1'),
            ('alert_2',    'alert_2.wav',    'notif-sound-alert-2'),
            ('alert_3',    'alert_3.wav',    'notif-sound-alert-3'),
            ('level_up',   'level_up.wav',   'notif-sound-level-up'),
            ('echo_alert', 'echo_alert.wav', 'notif-sound-echo-alert'),
            ('twinkle',    'twinkle.wav',    'notif-sound-twinkle'),
            ('default',    'default.wav',    'default');
        ");
        }

        /// <summary>
        /// IF EXISTS lets Down run even when the table is already gone.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS `notification_sounds`;
        ");
        }
    }
}
