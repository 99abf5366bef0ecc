/*
 * Creates inventory_sites, which links inventory rows to site rows in incident_locations, and
 * drops it on Down. MigrateInventorySiteData has a higher version value and fills this table from
 * inventory.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

[Migration(2606191048_35)]
public class AddInventorySitesTable : Migration
{
    public override void Up()
    {
        if (!Schema.Table("inventory_sites").Exists())
        {
            // Both foreign keys use NO ACTION, so deleting an inventory or incident_locations row
            // that still has links here fails. organisation_id has no foreign key, and modified_on
            // resets itself on every update.
            Execute.Sql(@"
                CREATE TABLE `inventory_sites` (
                    `id` int(11) NOT NULL AUTO_INCREMENT,
                    `inventory_id` int(11) NOT NULL,
                    `organisation_id` int(10) unsigned NOT NULL,
                    `site_id` int(10) unsigned NOT NULL,
                    `created_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    `created_by` int(11) NOT NULL,
                    `modified_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                    `modified_by` int(11) NOT NULL,
                    `status` tinyint(4) NOT NULL DEFAULT '1',
                    PRIMARY KEY (`id`),
                    KEY `idx_inventory_sites_inventory_id` (`inventory_id`),
                    KEY `idx_inventory_sites_site_id` (`site_id`),
                    CONSTRAINT `fk_inventory_sites_inventory`
                        FOREIGN KEY (`inventory_id`) REFERENCES `inventory` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
                    CONSTRAINT `fk_inventory_sites_location`
                        FOREIGN KEY (`site_id`) REFERENCES `incident_locations` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }
    }

    public override void Down()
    {
        // Guarded so that Down does nothing when the table is already gone.
        if (Schema.Table("inventory_sites").Exists())
        {
            Delete.Table("inventory_sites");
        }
    }
}
