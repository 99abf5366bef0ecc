/*
 * Creates the r12 table and its child table r12_checks, each with audit columns and a status flag,
 * and drops both on rollback. r12_checks.r12_id has a foreign key to r12.id, so Up creates the
 * parent first and Down drops the child first. This version sorts between AddR11Module and
 * AddR12Module.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    [Migration(260918114000)]
    public class CreateR12Tables : Migration
    {
        public override void Up()
        {
            CreateR12Table();
            CreateR12ChecksTable();
        }

        /// <summary>
        /// Each r12 row belongs to an organisation, a site in incident_locations and a category in
        /// category_configurations. Each of these links is a NO ACTION foreign key, so those parent
        /// rows cannot be deleted while r12 rows use them.
        /// </summary>
        private void CreateR12Table()
        {
            // uid is indexed but not unique, so two rows can share one. The status default is
            // written as the string '1', which MySQL stores as TINYINT 1. modified_on has no ON
            // UPDATE clause, so updates must set it themselves. IF NOT EXISTS keeps any existing
            // r12 table unchanged.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r12 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                r12_state VARCHAR(500) NOT NULL,
                r12_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_r12_uid (uid),
                INDEX idx_r12_org_id (organisation_id),
                INDEX idx_r12_site_id (site_id),
                INDEX idx_r12_category_id (category_id),
                INDEX idx_r12_state_type (r12_state_type_id),
                CONSTRAINT fk_r12_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r12_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r12_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        /// <summary>
        /// r12_id is indexed but not unique, so one r12 row can own many r12_checks rows. The four
        /// longtext columns, including transition_history, are nullable, so a row may hold any
        /// subset of them.
        /// </summary>
        private void CreateR12ChecksTable()
        {
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS r12_checks (
             id INT NOT NULL AUTO_INCREMENT,
             r12_id INT NOT NULL,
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
             INDEX idx_r12_checks_r12_id (r12_id),
             INDEX idx_r12_checks_org_id (organisation_id),
             CONSTRAINT fk_r12_checks_r12_id
                    FOREIGN KEY (r12_id)
                    REFERENCES r12 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_r12_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // These are separate statements, and r12_checks goes first because its foreign key
            // would block dropping r12.
            Execute.Sql("DROP TABLE IF EXISTS r12_checks;");
            Execute.Sql("DROP TABLE IF EXISTS r12;");
        }
    }
}
