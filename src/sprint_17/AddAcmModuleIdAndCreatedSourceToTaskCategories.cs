/*
 * Adds a nullable module reference, keyed to acm_modules, and a User/System creation-source enum
 * to task_categories.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250704101501)]
    public class AddAcmModuleIdAndCreatedSourceToTaskCategories : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `task_categories`
            ADD COLUMN `acm_module_id` INT NULL,
            ADD COLUMN `created_source` ENUM('User', 'System') NOT NULL DEFAULT 'User'
        ");

            // This is created after the ALTER because the key needs acm_module_id to exist.
            // Existing rows hold NULL in acm_module_id and 'User' in created_source, so none of
            // them fail the check.
            Create.ForeignKey("fk_task_categories_acm_module_id")
                .FromTable("task_categories").ForeignColumn("acm_module_id")
                .ToTable("acm_modules").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The key has to go before the column drop, because MySQL refuses to drop a column
            // while a constraint references it.
            Delete.ForeignKey("fk_task_categories_acm_module_id").OnTable("task_categories");

            Execute.Sql(@"
            ALTER TABLE `task_categories`
            DROP COLUMN `acm_module_id`,
            DROP COLUMN `created_source`
        ");
        }
    }
}
