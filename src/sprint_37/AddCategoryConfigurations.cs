/*
 * Creates two MySQL tables: per-organisation, per-module category configurations, and a link table
 * that ties each configuration to sites. Up creates the parent table before the link table,
 * because the link table's foreign key points at it. Down drops them in the reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending version order, so this runs after
    /// DropSafetyAlertsCategories (260324100000) and every other migration in this folder.
    /// </summary>
    [Migration(260324110000)]
    public class AddCategoryConfigurations : Migration
    {
        public override void Up()
        {
            // organisation_id and module_id are only indexed and have no foreign keys, so the
            // database does not check them. The configuration payload is an optional LONGTEXT that
            // defaults to NULL.
            Execute.Sql(@"
            CREATE TABLE category_configurations (
                id INT NOT NULL AUTO_INCREMENT,
                organisation_id INT NOT NULL,
                module_id INT NOT NULL,
                name VARCHAR(200) NOT NULL,
                configuration LONGTEXT NULL DEFAULT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NULL,
                modified_by INT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX IDX_category_configurations_organisation_id (organisation_id),
                INDEX IDX_category_configurations_module_id (module_id));
        ");

            // category_id is a signed INT to match the signed id of category_configurations, while
            // site_id is INT UNSIGNED. Creating this table fails if category_configurations does
            // not exist yet.
            Execute.Sql(@"
            CREATE TABLE category_configurations_sites (
                id INT NOT NULL AUTO_INCREMENT,
                category_id INT NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NULL,
                modified_by INT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX FK_category_sites_site_id_incident_idx (site_id),
                CONSTRAINT FK_category_sites_site_id_incident_locations_id
                FOREIGN KEY (site_id)
                REFERENCES incident_locations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
                INDEX FK_category_configs_sites_id_configs_id_idx (category_id),
                CONSTRAINT FK_category_configs_sites_id_configs_id
                FOREIGN KEY (category_id)
                REFERENCES category_configurations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
        }

        /// <summary>
        /// The link table is dropped first because its foreign key would block dropping
        /// category_configurations. IF EXISTS lets Down finish even when Up stopped partway.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS category_configurations_sites;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS category_configurations;
        ");
        }
    }
}
