/*
 * Creates the r10 table and its child r10_checks table on InnoDB, with foreign keys to
 * organisations and, for r10, to incident_locations and category_configurations, which must
 * already exist. Up builds the parent before the child and Down drops the child before the parent.
 * This order is needed because a foreign key needs its target table to exist and blocks dropping
 * that table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is lower than AddR10Module's 260918112500, so the tables exist before the
    /// module rows are registered.
    /// </summary>
    [Migration(260918112000)]
    public class CreateR10Tables : Migration
    {
        public override void Up()
        {
            CreateR10Table();
            // Must follow CreateR10Table because r10_checks.r10_id references r10.id.
            CreateR10ChecksTable();
        }

        private void CreateR10Table()
        {
            // IF NOT EXISTS keeps a rerun from failing, but it leaves an existing r10 untouched
            // even if its columns differ. uid has only a plain index, so duplicates are allowed.
            // modified_on lacks ON UPDATE, so it keeps its insert time unless set explicitly.
            // created_by and modified_by have no default and must be supplied. NO ACTION in InnoDB
            // rejects deleting a referenced organisation, site or category while r10 rows point at
            // it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r10 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r10_state VARCHAR(500) NOT NULL,
                r10_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r10_uid (uid),
                INDEX idx_r10_org_id (organisation_id),
                INDEX idx_r10_site_id (site_id),
                INDEX idx_r10_category_id (category_id),
                INDEX idx_r10_state_type (r10_state_type_id),
                CONSTRAINT fk_r10_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r10_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r10_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateR10ChecksTable()
        {
            // InnoDB requires referencing and referenced columns to share type and sign. r10_id is
            // therefore signed INT like r10.id, and organisation_id is INT UNSIGNED as in r10. The
            // four LONGTEXT columns are nullable, so a row can exist before any checks are stored.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r10_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r10_id INT NOT NULL,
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
             INDEX idx_r10_checks_r10_id (r10_id),
             INDEX idx_r10_checks_org_id (organisation_id),
             CONSTRAINT fk_r10_checks_r10_id
                    FOREIGN KEY (r10_id)
                    REFERENCES r10 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r10_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Dropped first, because its foreign key to r10 would otherwise block dropping r10.
            Execute.Sql("DROP TABLE IF EXISTS r10_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r10;");
        }
    }
}
