/*
 * Adds a nullable name column to org_module_trigger_configs, placed after organisation_id and
 * carrying a column comment; existing rows get NULL. Down drops the column along with any labels
 * it holds.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260519110000)]
    public class AddNameToTriggerConfigs : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE org_module_trigger_configs
            ADD COLUMN `name` VARCHAR(255) NULL
                COMMENT 'Human-readable label for the trigger config, used by the UI'
            AFTER organisation_id;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE org_module_trigger_configs
            DROP COLUMN `name`;
        ");
        }
    }
}
