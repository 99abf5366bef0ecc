/*
 * Creates the r7 table and its child r7_checks table on InnoDB. r7 has foreign keys to
 * organisations, incident_locations and category_configurations, and r7_checks has foreign keys to
 * r7 and organisations, so all referenced tables must exist beforehand. Up adds the parent before
 * the child, and Down removes the child before the parent.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This is the lowest version among these migrations, so the r7 tables exist before AddR7Module
    /// at 260916120500 registers the module.
    /// </summary>
    [Migration(260916120000)]
    public class CreateR7Tables : Migration
    {
        public override void Up()
        {
            CreateR7Table();
            // Depends on CreateR7Table, since r7_checks.r7_id references r7.id.
            CreateR7ChecksTable();
        }

        private void CreateR7Table()
        {
            // IF NOT EXISTS makes a rerun a no-op but does not alter an existing r7 whose columns
            // differ. uid is indexed without uniqueness. modified_on keeps its insert time unless
            // written explicitly. created_by and modified_by have no default. Under NO ACTION,
            // deleting a referenced organisation, site or category fails while r7 rows refer to
            // it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r7 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r7_state VARCHAR(500) NOT NULL,
                r7_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r7_uid (uid),
                INDEX idx_r7_org_id (organisation_id),
                INDEX idx_r7_site_id (site_id),
                INDEX idx_r7_category_id (category_id),
                INDEX idx_r7_state_type (r7_state_type_id),
                CONSTRAINT fk_r7_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r7_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r7_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateR7ChecksTable()
        {
            // InnoDB needs matching type and sign across each foreign key, so r7_id is a signed
            // INT like r7.id and organisation_id is INT UNSIGNED as in r7. The LONGTEXT columns
            // allow NULL, so checks can be filled in later.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r7_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r7_id INT NOT NULL,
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
             INDEX idx_r7_checks_r7_id (r7_id),
             INDEX idx_r7_checks_org_id (organisation_id),
             CONSTRAINT fk_r7_checks_r7_id
                    FOREIGN KEY (r7_id)
                    REFERENCES r7 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r7_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Dropped before r7, whose removal its foreign key would otherwise prevent.
            Execute.Sql("DROP TABLE IF EXISTS r7_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r7;");
        }
    }
}
