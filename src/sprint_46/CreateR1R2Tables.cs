/*
 * Creates two parent tables, r1 and r2, each with a child checks table whose rows point back to
 * one parent row and to an organisation. Up calls the four private builders in a fixed order, and
 * Down drops the same tables in the reverse order. The statements use IF NOT EXISTS and IF EXISTS,
 * so a table already present is left untouched and rerunning either direction raises no error. The
 * parent tables reference organisations, incident_locations and category_configurations, and those
 * tables must exist before Up runs.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 03, 10:05:00
    [Migration(260603100500)]
    public class CreateR1R2Tables : Migration
    {
        // ===============================
        // UP
        // ===============================
        public override void Up()
        {
            // r1 must be created before r1_checks, because the child's foreign key needs the
            // referenced table to exist when it is declared.
            CreateR1Table();
            CreateR1ChecksTable();
            // The r2 pair does not depend on the r1 pair. Only the parent-before-child order
            // matters within each pair.
            CreateR2Table();
            CreateR2ChecksTable();
        }


        // ===================================================
        // CREATE r1 TABLE
        // ===================================================
        private void CreateR1Table()
        {
            // IF NOT EXISTS checks only the table name, so an existing r1 with different columns
            // is kept as it is. InnoDB requires each foreign key column to match the referenced
            // column's type and signedness. That is why organisation_id and site_id are INT
            // UNSIGNED while category_id is a signed INT, so change them only together with those
            // keys. NO ACTION in InnoDB refuses to delete or rekey an organisation, site or
            // category while r1 rows still reference it. modified_on has no ON UPDATE clause, so
            // it keeps its insert time unless the writer sets it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r1 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r1_state VARCHAR(500) NOT NULL,
                r1_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r1_uid (uid),
                INDEX idx_r1_org_id (organisation_id),
                INDEX idx_r1_site_id (site_id),
                INDEX idx_r1_category_id (category_id),
                INDEX idx_r1_state_type (r1_state_type_id),
                CONSTRAINT fk_r1_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r1_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r1_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r1_checks TABLE
        // ===================================================
        private void CreateR1ChecksTable()
        {
            // r1_id is a plain INT so that it matches r1.id. It is not unique, so one r1 row can
            // have many checks rows. The four LONGTEXT columns are nullable, so any of them can be
            // left as NULL on insert.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r1_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r1_id INT NOT NULL,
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
             INDEX idx_r1_checks_r1_id (r1_id),
             INDEX idx_r1_checks_org_id (organisation_id),
             CONSTRAINT fk_r1_checks_r1_id
                    FOREIGN KEY (r1_id)
                    REFERENCES r1 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r1_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r2 TABLE
        // ===================================================
        private void CreateR2Table()
        {
            // Has the same layout as r1, but the columns, indexes and constraints carry the r2
            // prefix. MySQL requires foreign key constraint names to be unique within a schema, so
            // these names cannot reuse the r1 ones.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r2_state VARCHAR(500) NOT NULL,
                r2_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r2_uid (uid),
                INDEX idx_r2_org_id (organisation_id),
                INDEX idx_r2_site_id (site_id),
                INDEX idx_r2_category_id (category_id),
                INDEX idx_r2_state_type (r2_state_type_id),
                CONSTRAINT fk_r2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r2_checks TABLE
        // ===================================================
        private void CreateR2ChecksTable()
        {
            // Its r2_id foreign key ties each row to an existing r2 row, just as r1_checks is tied
            // to r1. Deleting an r2 row fails while checks rows still point at it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r2_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r2_id INT NOT NULL,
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
             INDEX idx_r2_checks_r2_id (r2_id),
             INDEX idx_r2_checks_org_id (organisation_id),
             CONSTRAINT fk_r2_checks_r2_id
                    FOREIGN KEY (r2_id)
                    REFERENCES r2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r2_checks_org_id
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
            // Children are dropped before their parents, because MySQL refuses to drop r2 while
            // r2_checks still holds a foreign key to it.
            Execute.Sql("DROP TABLE IF EXISTS r2_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r2;");
            // The r1 pair is dropped last, the reverse of Up. Because of IF EXISTS, a partly
            // rolled-back state can run Down again without error.
            Execute.Sql("DROP TABLE IF EXISTS r1_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r1;");
        }
    }
}
