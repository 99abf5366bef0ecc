/*
 * Adds an optional short code of up to 20 characters to task_categories, after status, and drops
 * it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250624111000)]
    public class AddShortCodeColumnInTaskCategories : Migration
    {
        public override void Up()
        {
            // No default is given, so existing categories start with NULL.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `task_categories`
                ADD COLUMN `short_code` VARCHAR(20) AFTER `status`;
                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            // Dropping the column discards all stored short codes.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `task_categories`
                DROP COLUMN `short_code`;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
