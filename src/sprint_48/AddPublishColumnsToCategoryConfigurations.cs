/*
 * Adds pending_configuration and is_published to category_configurations. Existing rows get
 * is_published 1 and a NULL pending_configuration.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_48;

[Migration(2607021100_00)]
public class AddPublishColumnsToCategoryConfigurations : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE `category_configurations`
            ADD COLUMN `pending_configuration` LONGTEXT NULL DEFAULT NULL,
            ADD COLUMN `is_published` TINYINT(1) NOT NULL DEFAULT 1;
        ");
    }

    public override void Down()
    {
        // Down drops both columns along with any values they hold.
        Execute.Sql(@"
            ALTER TABLE `category_configurations`
            DROP COLUMN `pending_configuration`,
            DROP COLUMN `is_published`;
        ");
    }
}
