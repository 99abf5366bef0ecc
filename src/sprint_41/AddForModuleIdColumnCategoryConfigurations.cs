/*
 * Adds a nullable for_module_id column, defaulting to NULL, to category_configurations along with
 * an index on it. Down removes the index first and then the column, in a single ALTER TABLE
 * statement.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260424182100)]
    public class AddForModuleIdColumnCategoryConfigurations : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
          ALTER TABLE category_configurations
            ADD COLUMN for_module_id INT(11) NULL DEFAULT NULL,
            ADD INDEX idx_category_configurations_for_module_id (for_module_id);
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE category_configurations
            DROP INDEX idx_category_configurations_for_module_id,
            DROP COLUMN for_module_id;
        ");
        }
    }
}
