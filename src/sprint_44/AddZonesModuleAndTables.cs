/*
 * Adds zones, each owned by one organisation, and zone_sites, which links zones to sites, then
 * registers a 'Zones' module with its organisation_modules entry and an 'app-Zones' module. Up
 * creates zones before zone_sites because zone_sites references zones, and the module inserts run
 * last. Down reverses this: module rows, then zone_sites, then zones. With no wrapping
 * transaction, a failure partway leaves the completed statements applied.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
	[Migration(260526130000, TransactionBehavior.None)]
	public class AddZonesModuleAndTables : Migration
	{
		public override void Up()
		{
			CreateZonesTable();
			CreateZoneSitesTable();
			InsertZoneModules();
		}

		private void CreateZonesTable()
		{
			// zone_name is not unique, so an organisation may hold several zones with the same
			// name. The organisation foreign key uses NO ACTION, so an organisation that has zones
			// cannot be deleted.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS zones (
                id INT NOT NULL AUTO_INCREMENT,
                zone_name VARCHAR(255) NOT NULL,
                description TEXT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                PRIMARY KEY (id),
                INDEX idx_zones_organisation_id (organisation_id),
                CONSTRAINT fk_zones_organisation_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		private void CreateZoneSitesTable()
		{
			// The unique key on (zone_id, site_id, organisation_id) stops a site being linked
			// twice to the same zone but lets one site belong to several zones. The key ignores
			// status, so a row of any status still blocks a second row for the same triple.
			// organisation_id is stored separately from zones.organisation_id, and nothing in the
			// schema requires the two to agree.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS zone_sites (
                id INT NOT NULL AUTO_INCREMENT,
                zone_id INT NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                PRIMARY KEY (id),
                UNIQUE KEY uq_zone_sites_zone_site_org (zone_id, site_id, organisation_id),
                INDEX idx_zone_sites_zone_id (zone_id),
                INDEX idx_zone_sites_site_id (site_id),
                INDEX idx_zone_sites_organisation_id (organisation_id),
                CONSTRAINT fk_zone_sites_zone_id
                    FOREIGN KEY (zone_id)
                    REFERENCES zones (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_zone_sites_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_zone_sites_organisation_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		private void InsertZoneModules()
		{
			Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Zones', 'Zones Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Zones'
                  AND status = 1
            );
        ");

			// Copies id and name from the active 'Zones' catalogue row, so it must run after the
			// first insert; the new entry gets is_mandatory, is_visible and position all 0.
			Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 0, 0
            FROM acm_modules am
            WHERE am.name = 'Zones'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Zones'
              );
        ");

			Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Zones', 'App Zones Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Zones'
                  AND status = 1
            );
        ");
		}

		public override void Down()
		{
			Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Zones';");

			// Deletes both names at any status.
			Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN ('Zones', 'app-Zones');
        ");

			Execute.Sql("DROP TABLE IF EXISTS zone_sites;");
			Execute.Sql("DROP TABLE IF EXISTS zones;");
		}
	}
}
