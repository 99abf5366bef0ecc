/*
 * Deletes duplicate user_devices rows that share a user and device id, then adds a unique key on
 * user_id plus the first 191 characters of device_id. Rollback drops only the key and does not
 * bring back the deleted rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_56
{
    [Migration(260823224100)]
    public class AddUniqueKeyToUserDevices : Migration
    {
        private const string TableName = "user_devices";
        private const string IndexName = "uq_user_devices_user_device";

        public override void Up()
        {
            // One row survives per group. Multiplying status by 10^10 and adding id ranks rows by
            // status first and id second, and the modulo recovers the id. Example: rows (status 1,
            // id 5) and (status 0, id 9) score 10000000005 and 9, so id 5 stays. Rows with a NULL
            // user_id or device_id never match the join and are kept.
            Execute.Sql(@"
            DELETE stale
            FROM user_devices stale
            JOIN (
                SELECT user_id,
                       LEFT(device_id, 191) AS device_key,
                       MAX(COALESCE(status, 0) * 10000000000 + id) % 10000000000 AS keep_id
                FROM user_devices
                WHERE user_id IS NOT NULL
                GROUP BY user_id, LEFT(device_id, 191)) keeper
              ON keeper.user_id = stale.user_id
             AND keeper.device_key = LEFT(stale.device_id, 191)
            WHERE stale.id <> keeper.keep_id;
        ");

            // The delete must run before this, because adding the key fails while duplicates
            // remain.
            if (!Schema.Table(TableName).Index(IndexName).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE `user_devices`
                ADD UNIQUE KEY `uq_user_devices_user_device` (`user_id`, `device_id`(191));
            ");
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Index(IndexName).Exists())
            {
                Execute.Sql(@"
                DROP INDEX `uq_user_devices_user_device` ON `user_devices`;
            ");
            }
        }
    }
}
