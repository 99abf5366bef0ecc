/*
 * Creates the r9 table and its child r9_checks table on InnoDB, with foreign keys to organisations
 * and, for r9, to incident_locations and category_configurations, which must already exist. Up
 * makes the parent then the child, and Down drops the child then the parent. A foreign key needs
 * its target table and blocks that table from being dropped.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is below AddR9Module's 260918111500, so FluentMigrator creates these tables
    /// before registering the module.
    /// </summary>
    [Migration(260918111000)]
    public class CreateR9Tables : Migration
    {
        public override void Up()
        {
            CreateR9Table();
            // Must come second, since r9_checks.r9_id references r9.id.
            CreateR9ChecksTable();
        }

        private void CreateR9Table()
        {
            // IF NOT EXISTS lets a rerun pass without error but leaves any existing r9 as it is.
            // uid has a non-unique index. modified_on has no ON UPDATE, and created_by and
            // modified_by have no default, so callers set them. NO ACTION blocks deleting an
            // organisation, site or category that r9 rows still reference.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r9 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r9_state VARCHAR(500) NOT NULL,
                r9_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r9_uid (uid),
                INDEX idx_r9_org_id (organisation_id),
                INDEX idx_r9_site_id (site_id),
                INDEX idx_r9_category_id (category_id),
                INDEX idx_r9_state_type (r9_state_type_id),
                CONSTRAINT fk_r9_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r9_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r9_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateR9ChecksTable()
        {
            // Because InnoDB foreign keys require matching type and sign, r9_id is signed INT like
            // r9.id and organisation_id is INT UNSIGNED like r9's. The LONGTEXT columns are
            // nullable.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r9_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r9_id INT NOT NULL,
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
             INDEX idx_r9_checks_r9_id (r9_id),
             INDEX idx_r9_checks_org_id (organisation_id),
             CONSTRAINT fk_r9_checks_r9_id
                    FOREIGN KEY (r9_id)
                    REFERENCES r9 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r9_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Goes first, since its foreign key to r9 would block dropping r9.
            Execute.Sql("DROP TABLE IF EXISTS r9_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r9;");
        }
    }
}
