/*
 * Adds a nullable integer notification_sound_id column to users on Up and drops it again on Down.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260710090000)]
    public class AddNotificationSoundIdColumnInUsersTable : Migration
    {
        public override void Up()
        {
            // Existing rows get NULL, so no backfill is needed, and this statement adds no foreign
            // key tying the value to a sound row.
            Execute.Sql(@"
            ALTER TABLE `users`
            ADD COLUMN `notification_sound_id` INT NULL DEFAULT NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `users`
            DROP COLUMN `notification_sound_id`;
        ");
        }
    }
}
