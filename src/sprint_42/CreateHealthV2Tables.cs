/*
 * Creates three tables for a health V2 feature: health_requests_v2 as the parent record, and
 * health_checks_v2 and health_assignees_v2 as children that reference it through health_v2_id.
 * Each CREATE uses IF NOT EXISTS, so an existing table is left untouched even if its columns
 * differ. Up creates the parent first and Down drops the children first, because the child foreign
 * keys would reject the opposite order. No module rows are registered here.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42
{
    [Migration(260429113000, TransactionBehavior.Default)]
    public class CreateHealthV2Tables : Migration
    {
        public override void Up()
        {
            // Must run before the two child tables, whose foreign keys point at this table's id.
            CreateHealthRequestsV2Table();
            CreateHealthChecksV2Table();
            CreateHealthAssigneesV2Table();
        }

        private void CreateHealthRequestsV2Table()
        {
            // Only organisation_id and site_id carry foreign keys; category_id is indexed but not
            // constrained, so any value is accepted. With NO ACTION, an organisation or location
            // that a request references cannot be deleted or have its id changed. incident_date is
            // required while due_date may be null.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS health_requests_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT UNSIGNED NOT NULL,
                description TEXT NULL,
                reported_by INT NOT NULL,
                incident_date DATETIME NOT NULL,
                due_date DATETIME NULL,
                health_state VARCHAR(500) NOT NULL,
                health_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_health_requests_v2_uid (uid),
                INDEX idx_health_requests_v2_org_id (organisation_id),
                INDEX idx_health_requests_v2_site_id (site_id),
                INDEX idx_health_requests_v2_category_id (category_id),
                INDEX idx_health_requests_v2_state_type (health_state_type_id),
                CONSTRAINT fk_health_requests_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_health_requests_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateHealthChecksV2Table()
        {
            // One request can have many check rows, since health_v2_id is indexed but not unique;
            // checks is a nullable LONGTEXT with no enforced structure.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS health_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                health_v2_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_health_checks_v2_health_id (health_v2_id),
                INDEX idx_health_checks_v2_org_id (organisation_id),
                CONSTRAINT fk_health_checks_v2_health_id
                    FOREIGN KEY (health_v2_id)
                    REFERENCES health_requests_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_health_checks_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateHealthAssigneesV2Table()
        {
            // assigned_to has no foreign key, so any integer is stored; one row per assignment
            // allows several assignees per request. Here created_by and modified_by are nullable
            // and unsigned, and modified_on may be null, unlike in the other two tables.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS health_assignees_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                health_v2_id INT NOT NULL,
                assigned_to INT NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT UNSIGNED NULL,
                modified_by INT UNSIGNED NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_health_assignees_v2_health_id (health_v2_id),
                INDEX idx_health_assignees_v2_assigned_to (assigned_to),
                CONSTRAINT fk_health_assignees_v2_health_id
                    FOREIGN KEY (health_v2_id)
                    REFERENCES health_requests_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // The two child tables go first; dropping health_requests_v2 while they still
            // reference it would fail.
            Execute.Sql("DROP TABLE IF EXISTS health_assignees_v2;");
            Execute.Sql("DROP TABLE IF EXISTS health_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS health_requests_v2;");
        }
    }
}
