/*
 * Extends the module trigger schema for status syncing. Up adds action_type to configs and
 * execution logs, makes target_module_type_id nullable and creates the status mappings table. It
 * also adds a message id, previous and new target state columns, and a three-column lookup index
 * to the logs. Every step is guarded by an existence check, either inline through Schema or in the
 * two helpers at the end, so a partly applied run can be repeated. Down removes the log changes
 * first, then the mappings table, then the config column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_62
{
    /// <summary>
    /// Lets a module trigger config act either as create_record (existing behaviour)
    /// or update_status - which MOVES the records already linked to the source record
    /// once the source record's state changes.
    ///
    /// Status changes are mapped from a source state to a target state in
    /// org_module_trigger_status_mappings.
    /// </summary>
    [Migration(261119120000)]
    public class AddTriggerStatusSync : Migration
    {
        private const string ConfigsTable = "org_module_trigger_configs";
        private const string StatusMappingsTable = "org_module_trigger_status_mappings";
        private const string ExecutionLogsTable = "module_trigger_execution_logs";

        /// <summary>
        /// action_type is added to both the configs table and the execution logs table, so this one
        /// constant serves both.
        /// </summary>
        private const string ActionTypeColumn = "action_type";
        private const string SourceMessageIdColumn = "source_message_id";
        private const string PreviousTargetStateColumn = "previous_target_state_type_id";
        private const string NewTargetStateColumn = "new_target_state_type_id";

        private const string StatusSyncIndex = "idx_mtel_status_sync";

        public override void Up()
        {
            // NOT NULL with a default lets the column be added to a table that already has rows,
            // and each existing config then reads as create_record.
            AddColumnIfMissing(ConfigsTable, ActionTypeColumn,
                "VARCHAR(30) NOT NULL DEFAULT 'create_record' " +
                "COMMENT 'create_record or update_status (move linked records)' " +
                "AFTER trigger_event");

            // update_status configs have no target module type of their own.
            Execute.Sql(@"
            ALTER TABLE org_module_trigger_configs
            MODIFY COLUMN target_module_type_id INT UNSIGNED NULL;
        ");

            // The new table's foreign key needs org_module_trigger_configs to exist, and Down
            // drops this table before it alters configs.
            CreateStatusMappingsTableIfMissing();

            // Idempotency key for status updates on
            // (trigger_config_id, source_message_id, target_record_id). Without it a
            // reprocessed NSQ message would update every linked record a second time.
            AddColumnIfMissing(ExecutionLogsTable, ActionTypeColumn,
                "VARCHAR(30) NOT NULL DEFAULT 'create_record' AFTER trigger_event");
            // The column is nullable, so log rows that already exist need no message id.
            AddColumnIfMissing(ExecutionLogsTable, SourceMessageIdColumn,
                "VARCHAR(64) NULL COMMENT 'NSQ message id, idempotency key for status updates'");
            // Both state columns are nullable, so existing log rows need no value.
            AddColumnIfMissing(ExecutionLogsTable, PreviousTargetStateColumn,
                "INT NULL");
            AddColumnIfMissing(ExecutionLogsTable, NewTargetStateColumn,
                "INT NULL");

            // The check is by index name, so the name written in the SQL below must stay equal to
            // StatusSyncIndex, or a rerun would try to add the index again.
            if (!Schema.Table(ExecutionLogsTable).Index(StatusSyncIndex).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE module_trigger_execution_logs
                ADD INDEX idx_mtel_status_sync
                    (trigger_config_id, source_message_id, target_record_id);
            ");
            }
        }

        public override void Down()
        {
            // The index is removed by name before the columns it covers are dropped.
            if (Schema.Table(ExecutionLogsTable).Index(StatusSyncIndex).Exists())
            {
                Execute.Sql("ALTER TABLE module_trigger_execution_logs DROP INDEX idx_mtel_status_sync;");
            }

            // Log columns are dropped in the reverse of the order Up added them.
            DropColumnIfExists(ExecutionLogsTable, NewTargetStateColumn);
            DropColumnIfExists(ExecutionLogsTable, PreviousTargetStateColumn);
            DropColumnIfExists(ExecutionLogsTable, SourceMessageIdColumn);
            DropColumnIfExists(ExecutionLogsTable, ActionTypeColumn);

            // The mappings table is dropped whole, together with any mappings stored in it.
            if (Schema.Table(StatusMappingsTable).Exists())
            {
                Execute.Sql("DROP TABLE org_module_trigger_status_mappings;");
            }

            if (Schema.Table(ConfigsTable).Column(ActionTypeColumn).Exists())
            {
                // Deactivate update_status configs before dropping action_type.
                Execute.Sql(@"
                UPDATE org_module_trigger_configs
                SET status = 0
                WHERE action_type = 'update_status';
            ");

                // Without the UPDATE above, update_status configs would stay at status 1 with
                // nothing left to mark them as update_status once this column is gone.
                Execute.Sql("ALTER TABLE org_module_trigger_configs DROP COLUMN action_type;");
            }
        }

        /// <summary>
        /// Creates the mappings table with a foreign key from trigger_config_id to the config row,
        /// and an index on (trigger_config_id, status) that serves lookups filtering on
        /// trigger_config_id, alone or with status. A table that already has this name is left as
        /// it is.
        /// </summary>
        private void CreateStatusMappingsTableIfMissing()
        {
            if (Schema.Table(StatusMappingsTable).Exists())
            {
                return;
            }

            Execute.Sql(@"
            CREATE TABLE org_module_trigger_status_mappings (
              id                    INT UNSIGNED NOT NULL AUTO_INCREMENT,
              trigger_config_id     INT UNSIGNED NOT NULL,
              source_state_type_id  INT          NOT NULL
                COMMENT 'Status the source record moved to',
              target_state_type_id  INT          NOT NULL
                COMMENT 'Status to set on the linked target records',
              status                TINYINT      NOT NULL DEFAULT '1',
              created_by            INT          NOT NULL,
              created_on            DATETIME     NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_by           INT          NOT NULL,
              modified_on           DATETIME     NOT NULL DEFAULT CURRENT_TIMESTAMP,
              PRIMARY KEY (id),
              INDEX idx_omtsm_config (trigger_config_id, status),
              CONSTRAINT FK_omtsm_trigger_config_id FOREIGN KEY (trigger_config_id)
                REFERENCES org_module_trigger_configs (id)
            );
        ");
        }

        /// <summary>
        /// Takes the column definition as raw MySQL text, so clauses such as COMMENT and AFTER can
        /// be included. Table, column and definition are inserted into the statement unquoted, so
        /// each must be valid SQL as given.
        /// </summary>
        private void AddColumnIfMissing(string table, string column, string definition)
        {
            if (!Schema.Table(table).Column(column).Exists())
            {
                Execute.Sql($"ALTER TABLE {table} ADD COLUMN {column} {definition};");
            }
        }

        /// <summary>
        /// Counterpart of AddColumnIfMissing. A column that is already absent is skipped, which
        /// lets Down run on a partly applied schema.
        /// </summary>
        private void DropColumnIfExists(string table, string column)
        {
            if (Schema.Table(table).Column(column).Exists())
            {
                Execute.Sql($"ALTER TABLE {table} DROP COLUMN {column};");
            }
        }
    }
}
