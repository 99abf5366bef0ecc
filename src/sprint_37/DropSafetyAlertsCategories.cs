/*
 * Removes the safety alert category tables but keeps safety_alerts.category_id as an indexed
 * column that no longer references anything. Up drops the foreign key, swaps its index for a new
 * one under a new name, then drops the link table and the categories table. Down rebuilds both
 * tables with the original definitions and restores the original index name and constraint, so the
 * schema matches AddSafetyAlerts again.
 */
using FluentMigrator;
using IncidentReporter.Migrations;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{

    /// <summary>
    /// Version 260324100000 runs after AddSafetyAlerts (260318150000), so the constraint and index
    /// names it drops must exist by then.
    /// </summary>
    [Migration(260324100000)]
    public class DropSafetyAlertsCategories : Migration
    {

        public override void Up()
        {
            // The foreign key must go first. MySQL refuses to drop an index a foreign key relies
            // on, and it refuses to drop safety_alerts_categories while safety_alerts still
            // references it.
            Execute.Sql(@"
            ALTER TABLE safety_alerts 
            DROP FOREIGN KEY FK_alerts_type_id;
        ");

            Execute.Sql(@"
            ALTER TABLE safety_alerts
            DROP INDEX FK_alerts_type_id_idx;
        ");

            // The index under a new name keeps lookups on category_id indexed. The column keeps
            // its NOT NULL INT UNSIGNED type, but the database no longer checks its values.
            Execute.Sql(@"
            ALTER TABLE safety_alerts 
            ADD INDEX alerts_category_id_idx (category_id);
        ");

            // The link table is dropped before categories because of its foreign key to them. IF
            // EXISTS tolerates a table that is already gone.
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alerts_categories_sites;
        ");
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alerts_categories;
        ");
        }

        /// <summary>
        /// Down recreates both tables empty; any categories or site links removed by Up are not
        /// restored.
        /// </summary>
        public override void Down()
        {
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

            // The index is swapped back to FK_alerts_type_id_idx so that the later DROP INDEX in
            // AddSafetyAlerts-era tooling and the constraint below find the expected name.
            Execute.Sql(@"
            ALTER TABLE safety_alerts 
            DROP INDEX alerts_category_id_idx;
        ");

            Execute.Sql(@"
            ALTER TABLE safety_alerts
            ADD INDEX FK_alerts_type_id_idx (category_id);
        ");

            // The constraint is added last, after both the referenced table and the index exist.
            // With foreign key checks on, MySQL checks existing rows, so this only succeeds when
            // every safety_alerts.category_id has a matching row in the freshly created, empty
            // categories table.
            Execute.Sql(@"
            ALTER TABLE safety_alerts 
            ADD CONSTRAINT FK_alerts_type_id
                FOREIGN KEY (category_id)
                REFERENCES safety_alerts_categories (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
        }
    }
}
