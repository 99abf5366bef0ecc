/*
 * Creates two MySQL tables for module lifecycle data: per-organisation, per-module renewal and
 * auto-close settings, and one row per record placing it in a renewal chain. Both are written as
 * raw SQL with CREATE TABLE IF NOT EXISTS, so running Up again against a database that already has
 * them changes nothing. Both reference organisations and acm_modules with NO ACTION foreign keys,
 * so those parent rows cannot be deleted while lifecycle rows point at them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    /// <summary>
    /// Creates two tables for the module lifecycle feature (SR3274-2).
    ///
    /// org_module_lifecycle_configs
    ///   Per-org, per-module renewal and auto-close settings.
    ///
    /// module_entity_lifecycles
    ///   Tracks renewal chains between related records of the same module.
    ///   Distinct from process_instance_parent — this covers the same module only.
    /// </summary>
    [Migration(260618120000)]
    public class CreateModuleLifecycleTables : Migration
    {
        public override void Up()
        {
            // The two tables do not reference each other, so these calls could run in either
            // order.
            CreateConfigTable();
            CreateLifecycleTable();
        }

        /// <summary>
        /// The unique key allows at most one settings row per module per organisation. A new row
        /// gets renewal on, a 3-day renewal window, auto-close off and a NULL max_renewals unless
        /// the insert gives other values.
        /// </summary>
        private void CreateConfigTable()
        {
            // IF NOT EXISTS skips the whole statement when the table is present, so an existing
            // table with a different shape is left as it is.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS org_module_lifecycle_configs (
                id INT NOT NULL AUTO_INCREMENT,
                organisation_id INT UNSIGNED NOT NULL,
                module_id INT NOT NULL,
                renewal_enabled TINYINT(1) NOT NULL DEFAULT 1,
                renewal_window_days INT NOT NULL DEFAULT 3,
                max_renewals INT NULL,
                auto_close_enabled TINYINT(1) NOT NULL DEFAULT 0,
                auto_close_from_state_type_id INT UNSIGNED NULL,
                auto_close_to_state_type_id INT UNSIGNED NULL,
                auto_close_trigger VARCHAR(100) NOT NULL DEFAULT 'AutoClose',
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL DEFAULT 0,
                modified_by INT NOT NULL DEFAULT 0,
                status TINYINT NOT NULL DEFAULT 1,
                PRIMARY KEY (id),
                UNIQUE KEY uq_omlc_org_module (organisation_id, module_id),
                INDEX idx_omlc_module_autoclose (module_id, auto_close_enabled, status),
                INDEX idx_omlc_org (organisation_id),
                CONSTRAINT fk_omlc_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_omlc_module_id
                    FOREIGN KEY (module_id)
                    REFERENCES acm_modules (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        /// <summary>
        /// The unique key gives each record at most one lifecycle row. parent_entity_id,
        /// root_entity_id and renewed_entity_id are plain integers without foreign keys, so the
        /// schema does not check that they name real records.
        /// </summary>
        private void CreateLifecycleTable()
        {
            // In idx_mel_renewal_deadline, renewal_deadline comes before is_renewed and status, so
            // a range on the deadline within one organisation and module can use the index; the
            // later two columns then only narrow rows within that range.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS module_entity_lifecycles (
                id INT NOT NULL AUTO_INCREMENT,
                organisation_id INT UNSIGNED NOT NULL,
                module_id INT NOT NULL,
                entity_id INT NOT NULL,
                parent_entity_id INT NULL,
                root_entity_id INT NULL,
                renewal_count INT NOT NULL DEFAULT 0,
                is_renewed TINYINT(1) NOT NULL DEFAULT 0,
                renewed_entity_id INT NULL,
                closed_on DATETIME NULL,
                renewal_deadline DATETIME NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL DEFAULT 0,
                modified_by INT NOT NULL DEFAULT 0,
                status TINYINT NOT NULL DEFAULT 1,
                PRIMARY KEY (id),
                UNIQUE KEY uq_mel_org_module_entity (organisation_id, module_id, entity_id),
                INDEX idx_mel_chain (organisation_id, module_id, root_entity_id),
                INDEX idx_mel_renewal_deadline (organisation_id, module_id, renewal_deadline, is_renewed, status),
                INDEX idx_mel_parent (organisation_id, module_id, parent_entity_id),
                CONSTRAINT fk_mel_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_mel_module_id
                    FOREIGN KEY (module_id)
                    REFERENCES acm_modules (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Neither table references the other, so the drop order is free; IF EXISTS keeps Down
            // from failing when a table is already gone.
            Execute.Sql("DROP TABLE IF EXISTS module_entity_lifecycles;");
            Execute.Sql("DROP TABLE IF EXISTS org_module_lifecycle_configs;");
        }
    }
}
