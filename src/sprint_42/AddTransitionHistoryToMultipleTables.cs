/*
 * Adds the same nullable LONGTEXT transition_history column to five checks tables. Down drops it
 * from the same five tables in the same order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260501115600, TransactionBehavior.Default)]
public class AddTransitionHistoryToMultipleTables : Migration
{
    public override void Up()
    {
        // The five ALTERs run in order as one batch. MySQL commits each DDL statement on its own,
        // so a failure on a later table leaves the earlier tables altered, and a rerun then fails
        // on the duplicate column.
        Execute.Sql(@"
            ALTER TABLE `fir_checks` ADD COLUMN `transition_history` LONGTEXT NULL;
            ALTER TABLE `action_tracker_checks` ADD COLUMN `transition_history` LONGTEXT NULL;
            ALTER TABLE `inspection_checks_v2` ADD COLUMN `transition_history` LONGTEXT NULL;
            ALTER TABLE `investigation_checks` ADD COLUMN `transition_history` LONGTEXT NULL;
            ALTER TABLE `work_permit_checks_v2` ADD COLUMN `transition_history` LONGTEXT NULL;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE `fir_checks` DROP COLUMN `transition_history`;
            ALTER TABLE `action_tracker_checks` DROP COLUMN `transition_history`;
            ALTER TABLE `inspection_checks_v2` DROP COLUMN `transition_history`;
            ALTER TABLE `investigation_checks` DROP COLUMN `transition_history`;
            ALTER TABLE `work_permit_checks_v2` DROP COLUMN `transition_history`;
        ");
    }
}
