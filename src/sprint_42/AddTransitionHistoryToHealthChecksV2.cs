/*
 * Adds a nullable LONGTEXT transition_history column to health_checks_v2 and leaves existing rows
 * NULL. Down drops the column along with whatever it holds.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260505120000, TransactionBehavior.Default)]
public class AddTransitionHistoryToHealthChecksV2 : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE `health_checks_v2` ADD COLUMN `transition_history` LONGTEXT NULL;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE `health_checks_v2` DROP COLUMN `transition_history`;
        ");
    }
}
