/*
 * Replaces the unique index on the four idempotency columns of module_trigger_execution_logs with
 * a plain index on the same columns, so repeated combinations become allowed while lookups stay
 * indexed; Down swaps them back.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42
{
    [Migration(260429150000, TransactionBehavior.Default)]
    public class DropUniqueIndexExecutionLogs : Migration
    {
        public override void Up()
        {
            // Create a regular (non-unique) index
            Execute.Sql(@"
            CREATE INDEX idx_mtel_idempotency 
            ON module_trigger_execution_logs 
            (trigger_config_id, source_record_id, trigger_event, target_module_id);
        ");

            // Now drop the unique one
            Execute.Sql(@"
            ALTER TABLE module_trigger_execution_logs
            DROP INDEX uq_mtel_idempotency;
        ");
        }

        public override void Down()
        {
            // This fails if duplicate combinations were stored while only the plain index existed;
            // the plain index is dropped only afterwards.
            Execute.Sql(@"
            CREATE UNIQUE INDEX uq_mtel_idempotency 
            ON module_trigger_execution_logs 
            (trigger_config_id, source_record_id, trigger_event, target_module_id);
        ");

            Execute.Sql(@"
            ALTER TABLE module_trigger_execution_logs
            DROP INDEX idx_mtel_idempotency;
        ");
        }
    }
}
