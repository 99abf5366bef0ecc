/*
 * Widens the unique key on user_module_notification_preferences to (user_id, org_id,
 * acm_module_id), allowing one row per module in each organisation. Rollback deletes rows until
 * only one remains per user and module.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_57
{
    [Migration(260909120000)]
    public class WidenUserModuleNotificationPreferencesKey : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE user_module_notification_preferences
                DROP INDEX uq_user_module,
                ADD UNIQUE KEY uq_user_org_module (user_id, org_id, acm_module_id);
        ");
        }

        public override void Down()
        {
            // GROUP_CONCAT lists each group's ids ordered by status, then modified_on, then id,
            // all descending, and SUBSTRING_INDEX keeps the first. Example: ids 3 (status 1,
            // older), 7 (status 1, newer) and 9 (status 0) give '7,3,9', so 7 is kept.
            Execute.Sql(@"
            DELETE p FROM user_module_notification_preferences p
            INNER JOIN (
                SELECT user_id,
                       acm_module_id,
                       CAST(
                           SUBSTRING_INDEX(
                               GROUP_CONCAT(id ORDER BY status DESC, modified_on DESC, id DESC),
                               ',', 1)
                       AS UNSIGNED) AS keep_id
                FROM user_module_notification_preferences
                GROUP BY user_id, acm_module_id
            ) keep
                ON keep.user_id = p.user_id
               AND keep.acm_module_id = p.acm_module_id
            WHERE p.id <> keep.keep_id;
        ");

            // This runs after the delete, since the narrower key cannot be added while duplicates
            // exist.
            Execute.Sql(@"
            ALTER TABLE user_module_notification_preferences
                DROP INDEX uq_user_org_module,
                ADD UNIQUE KEY uq_user_module (user_id, acm_module_id);
        ");
        }
    }
}
