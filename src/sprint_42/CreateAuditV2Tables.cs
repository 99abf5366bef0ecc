/*
 * Registers an Audit V2 module and its app counterpart, then creates an audits_v2 header table and
 * an audit_checks_v2 table that points at it. Module inserts are guarded by NOT EXISTS and tables
 * by IF NOT EXISTS, so rerunning Up adds nothing that is already present, and an existing table is
 * kept even if its columns differ. Down works in reverse dependency order: child table, parent
 * table, module link, then module rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42
{
    [Migration(260429160000, TransactionBehavior.Default)]
    public class CreateAuditV2Tables : Migration
    {
        public override void Up()
        {
            InsertAuditV2Modules();
            CreateAuditsV2Table();
            // Runs last because audit_checks_v2.audit_id references audits_v2(id), which must
            // already exist.
            CreateAuditChecksV2Table();
        }

        /// <summary>
        /// Three guarded inserts; the second reads the row the first one creates.
        /// </summary>
        private void InsertAuditV2Modules()
        {
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Audit V2', 'Audit V2 Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Audit V2' AND status = 1
            );
        ");

            // Inserted as visible but not mandatory; it copies the id and name of the active Audit
            // V2 row, so it depends on the insert above and adds nothing if that row is missing.
            Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 1, 0
            FROM acm_modules am
            WHERE am.name = 'Audit V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Audit V2'
              );
        ");

            // The app-side entry gets no organisation_modules link here.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Audit V2', 'App Audit V2 Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Audit V2' AND status = 1
            );
        ");
        }

        private void CreateAuditsV2Table()
        {
            // The foreign keys need organisations, incident_locations and category_configurations
            // to exist, and each referenced parent row must exist when an audit is inserted; NO
            // ACTION rejects deleting or re-keying a parent that audits still point to. uid is
            // indexed but not unique, so duplicate uids are accepted.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS audits_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                start_date DATETIME NULL,
                end_date DATETIME NULL,
                audit_state VARCHAR(500) NOT NULL,
                audit_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_audits_v2_uid (uid),
                INDEX idx_audits_v2_org_id (organisation_id),
                INDEX idx_audits_v2_site_id (site_id),
                INDEX idx_audits_v2_category_id (category_id),
                INDEX idx_audits_v2_state_type (audit_state_type_id),
                CONSTRAINT fk_audits_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_audits_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_audits_v2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateAuditChecksV2Table()
        {
            // Each audit can have many check rows, since audit_id is indexed but not unique;
            // checks is a nullable LONGTEXT with no structure enforced by the database.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS audit_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                audit_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_audit_checks_v2_audit_id (audit_id),
                INDEX idx_audit_checks_v2_org_id (organisation_id),
                CONSTRAINT fk_audit_checks_v2_audit_id
                    FOREIGN KEY (audit_id)
                    REFERENCES audits_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_audit_checks_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Dropped before audits_v2, because its foreign key would otherwise block dropping the
            // parent.
            Execute.Sql("DROP TABLE IF EXISTS audit_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS audits_v2;");
            // The link row goes before the module rows it was copied from.
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Audit V2';");
            Execute.Sql("DELETE FROM acm_modules WHERE name IN ('Audit V2', 'app-Audit V2');");
        }
    }
}
