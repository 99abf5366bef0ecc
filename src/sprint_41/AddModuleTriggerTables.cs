/*
 * Up builds three tables with raw MySQL passed through Execute.Sql, so the statements depend on
 * MySQL syntax such as AUTO_INCREMENT and INT UNSIGNED. org_module_trigger_configs is the parent
 * table: the field mappings and execution logs tables both have trigger_config_id foreign keys to
 * it, and that fixes the creation order. Down removes all eight named foreign keys and then drops
 * the tables in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    /// <summary>
    /// Creates the three tables that back the module trigger engine:
    ///   * org_module_trigger_configs — per-organisation trigger definitions
    ///   * org_module_trigger_field_mappings — column/section/check mappings
    ///     that tell the handler where to read source values and where to
    ///     write target values
    ///   * module_trigger_execution_logs — idempotency + audit trail of
    ///     every trigger execution attempt
    ///
    /// The foreign keys are declared inline within each CREATE TABLE.
    /// </summary>
    [Migration(260422200000)]
    public class AddModuleTriggerTables : Migration
    {
        public override void Up()
        {
            // The order matters because MySQL rejects a foreign key that names a table that has
            // not been created yet, and both later tables reference org_module_trigger_configs.id.
            CreateTriggerConfigsTable();
            CreateFieldMappingsTable();
            CreateExecutionLogsTable();
        }

        private void CreateTriggerConfigsTable()
        {
            // Lookups by organisation, source module and trigger event can use
            // idx_omtc_org_source_event. Under MySQL's leftmost-prefix rule, so can lookups on
            // organisation alone or on organisation plus source module, and the same index backs
            // FK_omtc_org_id. The condition_* and trigger_*_status columns are all nullable, so
            // the schema allows a config with no status transition and no field condition.
            // modified_on has a creation default but no ON UPDATE clause, so code that edits a row
            // must set it.
            Execute.Sql(@"
        CREATE TABLE org_module_trigger_configs (
          id                      INT UNSIGNED    NOT NULL AUTO_INCREMENT,
          organisation_id         INT UNSIGNED    NOT NULL,
          source_module_id        INT             NOT NULL,
          trigger_event           VARCHAR(50)     NOT NULL,
          source_module_type_id   INT UNSIGNED    NULL,
          trigger_from_status_id  INT UNSIGNED    NULL,
          trigger_to_status_id    INT UNSIGNED    NULL,
          condition_section_id    INT             NULL,
          condition_check_id      VARCHAR(100)    NULL,
          condition_operator      VARCHAR(50)     NULL,
          condition_value         VARCHAR(500)    NULL,
          target_module_id        INT             NOT NULL,
          target_module_type_id   INT UNSIGNED    NOT NULL,
          status                  TINYINT         NOT NULL DEFAULT '1',
          created_by              INT             NOT NULL,
          created_on              DATETIME        NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_by             INT             NOT NULL,
          modified_on             DATETIME        NOT NULL DEFAULT CURRENT_TIMESTAMP,
          PRIMARY KEY (id),
          INDEX idx_omtc_org_source_event 
            (organisation_id, source_module_id, trigger_event),
          CONSTRAINT FK_omtc_org_id FOREIGN KEY (organisation_id)
            REFERENCES organisations (id),
          CONSTRAINT FK_omtc_source_module_id FOREIGN KEY (source_module_id)
            REFERENCES acm_modules (id),
          CONSTRAINT FK_omtc_target_module_id FOREIGN KEY (target_module_id)
            REFERENCES acm_modules (id)
        );
        ");
        }

        private void CreateFieldMappingsTable()
        {
            // trigger_config_id is INT UNSIGNED to match org_module_trigger_configs.id, which
            // MySQL requires for the foreign key. Every source_* and target_* locator column is
            // nullable, and the schema does not tie which ones are filled to source_type or
            // target_type, so that pairing is left to the code that writes and reads these rows.
            Execute.Sql(@"
        CREATE TABLE org_module_trigger_field_mappings (
          id                  INT UNSIGNED    NOT NULL AUTO_INCREMENT,
          trigger_config_id   INT UNSIGNED    NOT NULL,
          source_type         VARCHAR(50)     NOT NULL,
          source_db_column    VARCHAR(100)    NULL,
          source_section_id   INT             NULL,
          source_check_id     VARCHAR(100)    NULL,
          source_static_value VARCHAR(500)    NULL,
          target_type         VARCHAR(50)     NOT NULL,
          target_db_column    VARCHAR(100)    NULL,
          target_section_id   INT             NULL,
          target_check_id     VARCHAR(100)    NULL,
          status              TINYINT         NOT NULL DEFAULT '1',
          created_by          INT             NOT NULL,
          created_on          DATETIME        NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_by         INT             NOT NULL,
          modified_on         DATETIME        NOT NULL DEFAULT CURRENT_TIMESTAMP,
          PRIMARY KEY (id),
          INDEX idx_omtfm_config (trigger_config_id),
          CONSTRAINT FK_omtfm_trigger_config_id FOREIGN KEY (trigger_config_id)
            REFERENCES org_module_trigger_configs (id)
        );
        ");
        }

        private void CreateExecutionLogsTable()
        {
            // uq_mtel_idempotency allows only one row per trigger config, source record, trigger
            // event and target module. For example, with config 7 and source record 42, a second
            // insert for the same event and target module fails with a duplicate-key error.
            // organisation_id and source_module_id are not part of that key. Because the unique
            // index leads with trigger_config_id, it also serves FK_mtel_trigger_config_id.
            // target_record_id and failure_reason are nullable, so a row can be written without
            // either of them.
            Execute.Sql(@"
        CREATE TABLE module_trigger_execution_logs (
          id                  INT UNSIGNED    NOT NULL AUTO_INCREMENT,
          trigger_config_id   INT UNSIGNED    NOT NULL,
          organisation_id     INT UNSIGNED    NOT NULL,
          source_module_id    INT             NOT NULL,
          source_record_id    INT             NOT NULL,
          trigger_event       VARCHAR(50)     NOT NULL,
          target_module_id    INT             NOT NULL,
          target_record_id    INT             NULL,
          execution_status    VARCHAR(20)     NOT NULL,
          failure_reason      TEXT            NULL,
          executed_on         DATETIME        NOT NULL DEFAULT CURRENT_TIMESTAMP,
          executed_by         INT             NOT NULL,
          PRIMARY KEY (id),
          UNIQUE INDEX uq_mtel_idempotency 
            (trigger_config_id, source_record_id, trigger_event, target_module_id),
          INDEX idx_mtel_org_source 
            (organisation_id, source_module_id, source_record_id),
          INDEX idx_mtel_status (execution_status),
          CONSTRAINT FK_mtel_trigger_config_id FOREIGN KEY (trigger_config_id)
            REFERENCES org_module_trigger_configs (id),
          CONSTRAINT FK_mtel_org_id FOREIGN KEY (organisation_id)
            REFERENCES organisations (id),
          CONSTRAINT FK_mtel_source_module_id FOREIGN KEY (source_module_id)
            REFERENCES acm_modules (id),
          CONSTRAINT FK_mtel_target_module_id FOREIGN KEY (target_module_id)
            REFERENCES acm_modules (id)
        );
        ");
        }

        public override void Down()
        {
            // Each foreign key is dropped by the name given in Up, first from the two referencing
            // tables and then from org_module_trigger_configs, so no constraint is left between
            // the tables when the DROP TABLE statements run.
            Execute.Sql(@"ALTER TABLE module_trigger_execution_logs
        DROP FOREIGN KEY FK_mtel_trigger_config_id;");
            Execute.Sql(@"ALTER TABLE module_trigger_execution_logs
        DROP FOREIGN KEY FK_mtel_org_id;");
            Execute.Sql(@"ALTER TABLE module_trigger_execution_logs
        DROP FOREIGN KEY FK_mtel_source_module_id;");
            Execute.Sql(@"ALTER TABLE module_trigger_execution_logs
        DROP FOREIGN KEY FK_mtel_target_module_id;");
            Execute.Sql(@"ALTER TABLE org_module_trigger_field_mappings
        DROP FOREIGN KEY FK_omtfm_trigger_config_id;");
            Execute.Sql(@"ALTER TABLE org_module_trigger_configs
        DROP FOREIGN KEY FK_omtc_org_id;");
            Execute.Sql(@"ALTER TABLE org_module_trigger_configs
        DROP FOREIGN KEY FK_omtc_source_module_id;");
            Execute.Sql(@"ALTER TABLE org_module_trigger_configs
        DROP FOREIGN KEY FK_omtc_target_module_id;");

            // Tables are dropped in the reverse of Up's creation order, with the referencing
            // tables going before org_module_trigger_configs.
            Execute.Sql("DROP TABLE IF EXISTS module_trigger_execution_logs;");
            Execute.Sql("DROP TABLE IF EXISTS org_module_trigger_field_mappings;");
            Execute.Sql("DROP TABLE IF EXISTS org_module_trigger_configs;");
        }
    }
}
