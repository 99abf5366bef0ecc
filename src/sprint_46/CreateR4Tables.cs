/*
 * Creates the r4 table and its r4_checks child, with the same columns, indexes and foreign keys as
 * the r3 pair under r4 names. Up creates the parent and then the child, and Down reverses that.
 * The version sorts before AddR4Module's, so the tables exist before the 'r4' module rows are
 * written. Both directions can be rerun because each statement checks whether the table exists.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 04, 10:30:00
    [Migration(260604103000)]
    public class CreateR4Tables : Migration
    {
        // ===============================
        // UP
        // ===============================
        public override void Up()
        {
            // r4 must exist before r4_checks is declared, because the child's foreign key points
            // at r4.id.
            CreateR4Table();
            CreateR4ChecksTable();
        }


        // ===================================================
        // CREATE r4 TABLE
        // ===================================================
        private void CreateR4Table()
        {
            // An existing table named r4 is kept as it is, even if its columns differ.
            // organisation_id and site_id are unsigned and category_id is signed, and each must
            // match the id it references. With the utf8 charset, MySQL stores at most three bytes
            // per character in uid and r4_state. modified_on is set only at insert, not on update.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r4 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r4_state VARCHAR(500) NOT NULL,
                r4_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r4_uid (uid),
                INDEX idx_r4_org_id (organisation_id),
                INDEX idx_r4_site_id (site_id),
                INDEX idx_r4_category_id (category_id),
                INDEX idx_r4_state_type (r4_state_type_id),
                CONSTRAINT fk_r4_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r4_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r4_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r4_checks TABLE
        // ===================================================
        private void CreateR4ChecksTable()
        {
            // r4_id matches the signed r4.id. Many checks rows may share one r4_id. The LONGTEXT
            // columns accept NULL, so a row can be inserted before any check data exists.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r4_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r4_id INT NOT NULL,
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
             INDEX idx_r4_checks_r4_id (r4_id),
             INDEX idx_r4_checks_org_id (organisation_id),
             CONSTRAINT fk_r4_checks_r4_id
                    FOREIGN KEY (r4_id)
                    REFERENCES r4 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r4_checks_org_id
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
            // The child table is dropped first, because MySQL refuses to drop r4 while a foreign
            // key from r4_checks references it.
            Execute.Sql("DROP TABLE IF EXISTS r4_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r4;");
        }
    }
}
