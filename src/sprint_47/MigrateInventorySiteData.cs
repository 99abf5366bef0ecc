/*
 * Copies each inventory row's single site into inventory_sites, then lets inventory.site_id be
 * NULL. Down reverses both steps in the opposite order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

[Migration(2606191147_40)]
public class MigrateInventorySiteData : Migration
{
    public override void Up()
    {
        // Rows with a NULL or 0 site_id are skipped, and so are inventory ids already linked, so a
        // rerun adds no duplicates. For example, inventory id 7 with site_id 3 yields one row (7,
        // 3).
        Execute.Sql(@"
            INSERT INTO `inventory_sites` (`inventory_id`, `organisation_id`, `site_id`, `created_on`, `created_by`, `modified_on`, `modified_by`, `status`)
            SELECT `id`, `organisation_id`, `site_id`, `created_on`, `created_by`, `modified_on`, `modified_by`, `status`
            FROM `inventory`
            WHERE `site_id` IS NOT NULL
              AND `site_id` > 0
              AND `id` NOT IN (SELECT `inventory_id` FROM `inventory_sites`);
        ");

        Execute.Sql(@"
            ALTER TABLE `inventory` MODIFY COLUMN `site_id` INT UNSIGNED NULL;
        ");
    }

    public override void Down()
    {
        // Down needs every inventory.site_id filled again before it can succeed. It then empties
        // inventory_sites completely.
        Execute.Sql(@"
            ALTER TABLE `inventory` MODIFY COLUMN `site_id` INT UNSIGNED NOT NULL;
        ");

        Execute.Sql(@"
            DELETE FROM `inventory_sites`;
        ");
    }
}
