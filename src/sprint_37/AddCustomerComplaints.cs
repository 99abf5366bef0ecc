/*
 * Builds the customer complaint tables: complaints tied to an organisation, a site and a
 * configuration, plus per-complaint check data and assignee rows. The configuration foreign key
 * points at customer_complaint_configurations, whose migration has a lower version number and so
 * runs earlier. Checks and assignees both reference customer_complaints, which fixes the order:
 * complaints are created before them and dropped after them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// 2026-02-24 Migration to add CustomerComplaints, CustomerComplaintChecks and CustomerComplaintAssignees tables.
    /// </summary>
    [Migration(260224154000)]
    public class AddCustomerComplaints : FluentMigrator.Migration
    {
        public override void Up()
        {
            // All three foreign keys use NO ACTION, so an organisation, site or configuration
            // referenced by a complaint cannot be deleted until the complaint is gone.
            // organisation_id and site_id are INT UNSIGNED to match the referenced id columns,
            // while configuration_id is a plain INT like customer_complaint_configurations.id.
            // Unlike the configuration tables, created_by and modified_by are required here.
            Execute.Sql(@"
            CREATE TABLE customer_complaints (
              id INT NOT NULL AUTO_INCREMENT,
              organisation_id INT UNSIGNED NOT NULL,
              site_id INT UNSIGNED NOT NULL,
              configuration_id INT NOT NULL,
              uid VARCHAR(255) NOT NULL,
              complaint_state VARCHAR(500) NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_customer_complaints_org_id_organisations_id_idx (organisation_id),
              INDEX FK_customer_complaints_site_id_locations_id_idx (site_id),
              INDEX FK_customer_complaints_config_id_configurations_id_idx (configuration_id),
              CONSTRAINT FK_customer_complaints_org_id_organisations_id
                FOREIGN KEY (organisation_id)
                REFERENCES organisations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_customer_complaints_site_id_locations_id
                FOREIGN KEY (site_id)
                REFERENCES incident_locations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_customer_complaints_config_id_configurations_id
              FOREIGN KEY (configuration_id)
              REFERENCES customer_complaint_configurations (id)
              ON DELETE NO ACTION
              ON UPDATE NO ACTION);
        ");
            // Each row holds a nullable LONGTEXT of check data for one complaint. No unique index
            // limits a complaint to one row, and a complaint that still has rows here cannot be
            // deleted.
            Execute.Sql(@"
            CREATE TABLE customer_complaint_checks (
              id INT NOT NULL AUTO_INCREMENT,
              customer_complaint_id INT NOT NULL,
              checks LONGTEXT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX 
                FK_complaint_checks_complaint_id_customer_complaints_id_idx (customer_complaint_id),
              CONSTRAINT FK_complaint_checks_complaint_id_customer_complaints_id
                FOREIGN KEY (customer_complaint_id)
                REFERENCES customer_complaints (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
            // Links a complaint to a user through assigned_to. Because there is no unique index on
            // the pair, one complaint may have many assignees and the same user may appear more
            // than once.
            Execute.Sql(@"
            CREATE TABLE customer_complaints_assignees (
              id INT NOT NULL AUTO_INCREMENT,
              customer_complaint_id INT NOT NULL,
              assigned_to INT UNSIGNED NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_complaint_assignees_complaint_id_complaints_id_idx (customer_complaint_id),
              INDEX FK_complaint_assignees_assigned_to_users_id_idx (assigned_to),
              CONSTRAINT FK_complaint_assignees_complaint_id_complaints_id
                FOREIGN KEY (customer_complaint_id)
                REFERENCES customer_complaints (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_complaint_assignees_assigned_to_users_id
                FOREIGN KEY (assigned_to)
                REFERENCES users (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
        }

        /// <summary>
        /// Children are dropped before customer_complaints so that no foreign key still refers to
        /// it, and IF EXISTS lets Down succeed when a table is already gone.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS customer_complaints_assignees;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS customer_complaint_checks;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS customer_complaints;
        ");
        }
    }
}
