/*
 * Builds the safety alert schema: categories per organisation, a category-to-site link, the alerts
 * themselves and their assignees. Up creates the tables in dependency order, so each foreign key
 * points at a table that already exists. Down drops them in exactly the reverse order. The
 * constraint and index names given here are relied on by DropSafetyAlertsCategories, which removes
 * some of them by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Version 260318150000 places this before InsertSafetyAlertsInAcmModules and
    /// DropSafetyAlertsCategories, both of which depend on the tables it creates.
    /// </summary>
    [Migration(260318150000)]
    public class AddSafetyAlerts : Migration
    {
        public override void Up()
        {
            // Categories belong to one organisation through an INT UNSIGNED key. With ON DELETE NO
            // ACTION, deleting an organisation that still has categories is rejected rather than
            // cascaded. created_by and modified_by are NOT NULL with no default, so every insert
            // must supply them.
            Execute.Sql(@"
            CREATE TABLE safety_alerts_categories (
              id INT UNSIGNED NOT NULL AUTO_INCREMENT,
              organisation_id INT UNSIGNED NOT NULL,
              name VARCHAR(500) NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_alerts_type_org_idx (organisation_id),
              CONSTRAINT FK_alerts_type_org
                FOREIGN KEY (organisation_id)
                REFERENCES organisations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");

            // Each row links one category to one site in incident_locations. Nothing here prevents
            // the same category and site pair from appearing twice.
            Execute.Sql(@"
            CREATE TABLE safety_alerts_categories_sites (
              id INT UNSIGNED NOT NULL AUTO_INCREMENT,
              category_id INT UNSIGNED NOT NULL,
              site_id INT UNSIGNED NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_alerts_type_sites_category_idx (category_id),
              INDEX FK_alerts_type_sites_site_id_idx (site_id),
              CONSTRAINT FK_alerts_type_sites_category
                FOREIGN KEY (category_id)
                REFERENCES safety_alerts_categories (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_alerts_type_sites_site_id
                FOREIGN KEY (site_id)
                REFERENCES incident_locations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
            // An alert points at an organisation, a site and a category, and each foreign key has
            // its own index. The names FK_alerts_type_id and FK_alerts_type_id_idx are dropped by
            // name in DropSafetyAlertsCategories, so renaming them here would break that
            // migration. reported_by has no foreign key. alert_state is free text up to 500
            // characters.
            Execute.Sql(@"
            CREATE TABLE safety_alerts (
              id INT UNSIGNED NOT NULL AUTO_INCREMENT,
              organisation_id INT UNSIGNED NOT NULL,
              site_id INT UNSIGNED NOT NULL,
              category_id INT UNSIGNED NOT NULL,
              uid VARCHAR(255) NOT NULL,
              description TEXT NULL,
              alert_state VARCHAR(500) NOT NULL,
              reported_by INT NOT NULL,
              alert_timestamp DATETIME NOT NULL,
              due_date DATETIME NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_alerts_org_id_idx (organisation_id),
              INDEX FK_alerts_site_id_idx (site_id),
              INDEX FK_alerts_type_id_idx (category_id),
              CONSTRAINT FK_alerts_org_id
                FOREIGN KEY (organisation_id)
                REFERENCES organisations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_alerts_site_id
                FOREIGN KEY (site_id)
                REFERENCES incident_locations (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_alerts_type_id
                FOREIGN KEY (category_id)
                REFERENCES safety_alerts_categories (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
            // Each row assigns one user to one alert, so an alert with three assignees has three
            // rows. Because both keys use NO ACTION, an alert or user cannot be deleted while
            // assignee rows still point at it.
            Execute.Sql(@"
            CREATE TABLE safety_alerts_assignees (
              id INT UNSIGNED NOT NULL AUTO_INCREMENT,
              safety_alert_id INT UNSIGNED NOT NULL,
              assigned_to INT UNSIGNED NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_alert_assignees_alert_id_idx (safety_alert_id),
              INDEX FK_alert_assignees_assigned_to_idx (assigned_to),
              CONSTRAINT FK_alert_assignees_alert_id
                FOREIGN KEY (safety_alert_id)
                REFERENCES safety_alerts (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_alert_assignees_assigned_to
                FOREIGN KEY (assigned_to)
                REFERENCES users (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
        }

        /// <summary>
        /// The tables are dropped child first: assignees, alerts, the category-site link, then
        /// categories. Any other order would be stopped by the foreign keys.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alerts_assignees;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alerts;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alerts_categories_sites;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alerts_categories;
        ");
        }
    }
}
