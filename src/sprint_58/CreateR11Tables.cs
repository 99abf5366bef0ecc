/*
 * Creates the r11 table and its child r11_checks table on InnoDB, with foreign keys to
 * organisations and, for r11, to incident_locations and category_configurations, which must
 * already exist. Up creates the parent first and Down drops the child first. A foreign key needs
 * its target table to exist and prevents dropping the table it references.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, and this one comes after
    /// CreateR10Tables' 260918112000.
    /// </summary>
    [Migration(260918113000)]
    public class CreateR11Tables : Migration
    {
        public override void Up()
        {
            CreateR11Table();
            // Runs after CreateR11Table because r11_checks.r11_id references r11.id.
            CreateR11ChecksTable();
        }

        private void CreateR11Table()
        {
            // If r11 already exists, IF NOT EXISTS skips it, even when its columns differ. The uid
            // index is not unique, so repeated uids are accepted. modified_on is not updated
            // automatically, and created_by and modified_by have no default, so inserts must
            // provide them. With NO ACTION, InnoDB refuses to delete an organisation, site or
            // category that r11 rows still reference.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r11 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r11_state VARCHAR(500) NOT NULL,
                r11_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r11_uid (uid),
                INDEX idx_r11_org_id (organisation_id),
                INDEX idx_r11_site_id (site_id),
                INDEX idx_r11_category_id (category_id),
                INDEX idx_r11_state_type (r11_state_type_id),
                CONSTRAINT fk_r11_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r11_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r11_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateR11ChecksTable()
        {
            // r11_id is signed INT to match r11.id, and organisation_id is INT UNSIGNED to match
            // r11.organisation_id, because InnoDB foreign keys require equal type and sign on both
            // sides. The checks, action_checks, list_page_checks and transition_history columns
            // are nullable.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r11_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r11_id INT NOT NULL,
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
             INDEX idx_r11_checks_r11_id (r11_id),
             INDEX idx_r11_checks_org_id (organisation_id),
             CONSTRAINT fk_r11_checks_r11_id
                    FOREIGN KEY (r11_id)
                    REFERENCES r11 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r11_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // The child goes first, since its foreign key to r11 would block dropping r11.
            Execute.Sql("DROP TABLE IF EXISTS r11_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r11;");
        }
    }
}
