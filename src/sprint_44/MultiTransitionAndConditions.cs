using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
    [Migration(260527120000, TransactionBehavior.None)]
    public class MultiTransitionAndConditions : Migration
    {
        /// <summary>
        /// Reshape `org_module_trigger_configs` to support multi-from / multi-to
        /// transitions per step and a multi-select list of condition logic ids
        /// per step (one row covers many from→to pairs and many logic checks).
        /// JSON arrays are stored as TEXT.
        /// </summary>
        public override void Up()
        {
            // Returns quietly when the table is absent, so this migration can run on databases
            // that never had trigger configs.
            if (!Schema.Table("org_module_trigger_configs").Exists())
            {
                return;
            }

            // Widening to TEXT keeps existing values; the columns now hold JSON arrays of ids.
            Execute.Sql(@"
                ALTER TABLE org_module_trigger_configs
                  MODIFY trigger_from_status_id TEXT NULL,
                  MODIFY trigger_to_status_id   TEXT NULL,
                  MODIFY condition_check_id     TEXT NULL;");
        }

        public override void Down()
        {
            if (!Schema.Table("org_module_trigger_configs").Exists())
            {
                return;
            }

            // Narrowing back fails, or truncates values depending on SQL mode, when stored arrays
            // exceed 255 or 100 characters.
            Execute.Sql(@"
                ALTER TABLE org_module_trigger_configs
                  MODIFY trigger_from_status_id VARCHAR(255) NULL,
                  MODIFY trigger_to_status_id   VARCHAR(255) NULL,
                  MODIFY condition_check_id     VARCHAR(100) NULL;");
        }
    }
}
