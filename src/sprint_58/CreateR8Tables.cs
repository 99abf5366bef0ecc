/*
 * Creates the r8 table and its child r8_checks table on InnoDB, linked by foreign keys to
 * organisations and, for r8, to incident_locations and category_configurations, which must already
 * exist. Creation runs parent then child and removal runs child then parent. This is because a
 * foreign key cannot point at a missing table and blocks dropping its target.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is below AddR8Module's 260918110500, so the tables are in place before the
    /// module rows are added.
    /// </summary>
    [Migration(260918110000)]
    public class CreateR8Tables : Migration
    {
        public override void Up()
        {
            CreateR8Table();
            // Requires r8 to exist first, because r8_checks.r8_id references r8.id.
            CreateR8ChecksTable();
        }

        private void CreateR8Table()
        {
            // A rerun skips creation through IF NOT EXISTS, even if an older r8 has a different
            // shape. uid is indexed but can repeat. modified_on is set only at insert unless
            // written explicitly. created_by and modified_by must be given because they have no
            // default. NO ACTION makes InnoDB reject deleting an organisation, site or category
            // still referenced by r8.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r8 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r8_state VARCHAR(500) NOT NULL,
                r8_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r8_uid (uid),
                INDEX idx_r8_org_id (organisation_id),
                INDEX idx_r8_site_id (site_id),
                INDEX idx_r8_category_id (category_id),
                INDEX idx_r8_state_type (r8_state_type_id),
                CONSTRAINT fk_r8_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r8_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r8_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateR8ChecksTable()
        {
            // r8_id is signed INT like r8.id, and organisation_id is INT UNSIGNED like
            // r8.organisation_id, since InnoDB foreign keys need the same type and sign on both
            // ends. All four LONGTEXT columns accept NULL.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r8_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r8_id INT NOT NULL,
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
             INDEX idx_r8_checks_r8_id (r8_id),
             INDEX idx_r8_checks_org_id (organisation_id),
             CONSTRAINT fk_r8_checks_r8_id
                    FOREIGN KEY (r8_id)
                    REFERENCES r8 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r8_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Removed before r8, because its foreign key to r8 would stop r8 from being dropped.
            Execute.Sql("DROP TABLE IF EXISTS r8_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r8;");
        }
    }
}
