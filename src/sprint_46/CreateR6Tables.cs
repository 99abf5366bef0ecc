/*
 * Creates the r6 table and its r6_checks child, with the same structure as the earlier r-tables in
 * this sprint. Up creates r6 and then r6_checks, and Down drops them in the opposite order. Its
 * version is the highest among these migrations, so it is applied last. IF NOT EXISTS and IF
 * EXISTS make each direction repeatable.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    // Timestamp: yyMMddhhmmss (12 digits) = year 26, month 06, day 04, 10:50:00
    [Migration(260604105000)]
    public class CreateR6Tables : Migration
    {
        // ===============================
        // UP
        // ===============================
        public override void Up()
        {
            // The child table's foreign key needs r6 in place, so the parent is created first.
            CreateR6Table();
            CreateR6ChecksTable();
        }


        // ===================================================
        // CREATE r6 TABLE
        // ===================================================
        private void CreateR6Table()
        {
            // A table already named r6 is left untouched, whatever its columns. The foreign key
            // columns must keep the type and signedness of the referenced ids, which is why
            // organisation_id and site_id are unsigned while category_id is signed. Under NO
            // ACTION, deleting an organisation, site or category that r6 rows reference is
            // refused. modified_on is not refreshed automatically on update.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r6 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r6_state VARCHAR(500) NOT NULL,
                r6_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r6_uid (uid),
                INDEX idx_r6_org_id (organisation_id),
                INDEX idx_r6_site_id (site_id),
                INDEX idx_r6_category_id (category_id),
                INDEX idx_r6_state_type (r6_state_type_id),
                CONSTRAINT fk_r6_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r6_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r6_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }


        // ===================================================
        // CREATE r6_checks TABLE
        // ===================================================
        private void CreateR6ChecksTable()
        {
            // r6_id matches the signed r6.id and may repeat, so an r6 row can own several checks
            // rows. An r6 row cannot be deleted until its checks rows are removed.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r6_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r6_id INT NOT NULL,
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
             INDEX idx_r6_checks_r6_id (r6_id),
             INDEX idx_r6_checks_org_id (organisation_id),
             CONSTRAINT fk_r6_checks_r6_id
                    FOREIGN KEY (r6_id)
                    REFERENCES r6 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r6_checks_org_id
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
            // r6_checks is dropped before r6, because MySQL blocks dropping a table that another
            // table's foreign key still references.
            Execute.Sql("DROP TABLE IF EXISTS r6_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r6;");
        }
    }
}
