/*
 * Adds a nullable user_id and an is_blacklisted flag to jwt_token_blacklist using raw MySQL, and
 * removes both on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250624110700)]
    public class AddUserIdAndIsBlacklistedColumnsInJwtTokenBlacklist : Migration
    {
        public override void Up()

        {
            // Existing rows get NULL for user_id and 0 for is_blacklisted, and AFTER only fixes
            // the column position.
            Execute.Sql(@"
            ALTER TABLE `jwt_token_blacklist`
            ADD COLUMN `user_id` INT(10) UNSIGNED AFTER `jti`,
            ADD COLUMN `is_blacklisted` TINYINT(1) DEFAULT 0 AFTER `user_id`
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `jwt_token_blacklist`
            DROP COLUMN `is_blacklisted`,
            DROP COLUMN `user_id`
        ");
        }
    }
}
