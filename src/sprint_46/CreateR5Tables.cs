/*
 * Creates the r5 table and its r5_checks child, following the same pattern as the r3 and r4 pairs.
 * Up runs the two builders parent first, and Down drops the child first so that no foreign key
 * blocks a drop. AddR5Module has the higher version, so it runs after these tables exist. The
 * existence checks make both Up and Down safe to repeat.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 04, 10:40:00
    [Migration(260604104000)]
    public class CreateR5Tables : Migration
    {
        // ===============================
        // UP
        // ===============================
        public override void Up()
        {
            // Reversing these two calls would make the r5_checks foreign key refer to a table that
            // does not exist yet.
            CreateR5Table();
            CreateR5ChecksTable();
        }


        // ===================================================
        // CREATE r5 TABLE
        // ===================================================
        private void CreateR5Table()
        {
            // Depends on organisations, incident_locations and category_configurations being
            // present. Each foreign key column copies the type and signedness of the referenced
            // id, as InnoDB requires. Deleting a referenced organisation, site or category fails
            // while r5 rows point at it. The uid index allows repeated values.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r5 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r5_state VARCHAR(500) NOT NULL,
                r5_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r5_uid (uid),
                INDEX idx_r5_org_id (organisation_id),
                INDEX idx_r5_site_id (site_id),
                INDEX idx_r5_category_id (category_id),
                INDEX idx_r5_state_type (r5_state_type_id),
                CONSTRAINT fk_r5_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r5_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r5_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r5_checks TABLE
        // ===================================================
        private void CreateR5ChecksTable()
        {
            // Each row must reference an existing r5 row and organisation. status is stored as 1
            // when it is not given, and r5_id has no uniqueness rule, so one r5 row can collect
            // many checks rows.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r5_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r5_id INT NOT NULL,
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
             INDEX idx_r5_checks_r5_id (r5_id),
             INDEX idx_r5_checks_org_id (organisation_id),
             CONSTRAINT fk_r5_checks_r5_id
                    FOREIGN KEY (r5_id)
                    REFERENCES r5 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r5_checks_org_id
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
            // r5_checks goes first, because dropping r5 while it is still referenced by a foreign
            // key fails in MySQL.
            Execute.Sql("DROP TABLE IF EXISTS r5_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r5;");
        }
    }
}
