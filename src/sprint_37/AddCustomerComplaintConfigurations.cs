/*
 * Creates the storage for customer complaint configurations: a per-organisation table holding a
 * named configuration body, and a link table assigning each configuration to sites in
 * incident_locations. The link table has foreign keys to both the configuration table and
 * incident_locations. Up must therefore create the configuration table first, and Down must drop
 * the link table first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260224150000)]
    public class AddCustomerComplaintConfigurations : Migration
    {
        public override void Up()
        {
            // organisation_id is indexed but has no foreign key, and configuration is a nullable
            // LONGTEXT. New rows start with status 1 and both timestamps set to the insert time.
            Execute.Sql(@"
            CREATE TABLE customer_complaint_configurations (
                id INT NOT NULL AUTO_INCREMENT,
                organisation_id INT NOT NULL,
                name VARCHAR(200) NOT NULL,
                configuration LONGTEXT NULL DEFAULT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NULL,
                modified_by INT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX IDX_customer_complaint_configurations_organisation_id (organisation_id));
        ");
            // site_id is INT UNSIGNED because a foreign key column must match the type of
            // incident_locations.id. With NO ACTION, a site or configuration cannot be deleted
            // while link rows point to it.
            Execute.Sql(@"
            CREATE TABLE customer_complaint_configurations_sites (
                id INT NOT NULL AUTO_INCREMENT,
                configuration_id INT NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NULL,
                modified_by INT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX FK_complaint_configs_sites_site_id_incident_idx (site_id),
                CONSTRAINT FK_complaint_configs_sites_site_id_incident_locations_id
                FOREIGN KEY (site_id)
                REFERENCES incident_locations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
                INDEX FK_complaint_configs_config_id_configs_id_idx (configuration_id),
                CONSTRAINT FK_complaint_configs_config_id_configs_id
                FOREIGN KEY (configuration_id)
                REFERENCES customer_complaint_configurations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS customer_complaint_configurations_sites;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS customer_complaint_configurations;
        ");
        }
    }
}
