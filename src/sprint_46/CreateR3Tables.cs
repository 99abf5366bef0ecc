/*
 * Creates the r3 table and its r3_checks child, with the same layout as the r1 and r2 tables. Up
 * builds the parent and then the child, and Down drops the child and then the parent. Its version
 * is below AddR3Module's, so the tables exist before the 'r3' module rows are added. IF NOT EXISTS
 * and IF EXISTS let both directions be rerun.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 03, 10:15:00
    [Migration(260603101500)]
    public class CreateR3Tables : Migration
    {
        // ===============================
        // UP
        // ===============================
        public override void Up()
        {
            // This order is required, because r3_checks declares a foreign key to r3, which must
            // already exist.
            CreateR3Table();
            CreateR3ChecksTable();
        }


        // ===================================================
        // CREATE r3 TABLE
        // ===================================================
        private void CreateR3Table()
        {
            // organisations, incident_locations and category_configurations must exist first, or
            // the foreign keys cannot be created. Each key column keeps the type and signedness of
            // the id it points to, as InnoDB requires. The uid index is not unique, so two r3 rows
            // can share a uid. status defaults to 1 when an insert omits it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r3 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r3_state VARCHAR(500) NOT NULL,
                r3_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r3_uid (uid),
                INDEX idx_r3_org_id (organisation_id),
                INDEX idx_r3_site_id (site_id),
                INDEX idx_r3_category_id (category_id),
                INDEX idx_r3_state_type (r3_state_type_id),
                CONSTRAINT fk_r3_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r3_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r3_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r3_checks TABLE
        // ===================================================
        private void CreateR3ChecksTable()
        {
            // Each checks row needs an existing r3 row and an existing organisation. Because of NO
            // ACTION, an r3 row cannot be deleted until its checks rows are removed.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r3_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r3_id INT NOT NULL,
             organisation_id INT UNSIGNED NOT NULL,
             checks LONGTEXT NULL,
             action_checks LONGTEXT NULL,
             list_page_checks LONGTEXT NULL,
             transition_history LONGTEXT NULL,
             created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
             modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
             created_by INT NOT NULL,
             modified_by INT NOT NULL,
             status TINYINT NOT NULL DEFAULT '1',
             PRIMARY KEY (id),
             INDEX idx_r3_checks_r3_id (r3_id),
             INDEX idx_r3_checks_org_id (organisation_id),
             CONSTRAINT fk_r3_checks_r3_id
                    FOREIGN KEY (r3_id)
                    REFERENCES r3 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r3_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===============================
        // DOWN
        // ===============================
        public override void Down()
        {
            // Dropping r3 first would fail, because r3_checks still references it.
            Execute.Sql("DROP TABLE IF EXISTS r3_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r3;");
        }
    }
}
