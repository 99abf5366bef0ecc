/*
 * Adds three columns to org_module_trigger_configs that, going by their column comments, switch on
 * and locate a back-fill of a source record's checks JSON. Down drops all three in one statement.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260504103000, TransactionBehavior.Default)]
public class AddReverseAssociationToTriggerConfigs : Migration
{
    public override void Up()
    {
        // The flag is NOT NULL DEFAULT 0, so every existing trigger config starts with reverse
        // association off, and the two locator columns start as NULL.
        Execute.Sql(@"
            ALTER TABLE org_module_trigger_configs
            ADD COLUMN enable_reverse_association TINYINT      NOT NULL DEFAULT 0
                COMMENT '1 = after target record created, back-fill source record checks JSON',
            ADD COLUMN reverse_section_id         INT          NULL
                COMMENT 'Section ID in source checks JSON to target',
            ADD COLUMN reverse_check_id           VARCHAR(100) NULL
                COMMENT 'Check ID in source checks JSON to update with the new target record ID';
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE org_module_trigger_configs
            DROP COLUMN enable_reverse_association,
            DROP COLUMN reverse_section_id,
            DROP COLUMN reverse_check_id;
        ");
    }
}
