/*
 * Adds a nullable LONGTEXT transition_history column to safety_alert_checks, placed directly after
 * checks; Down drops it, discarding whatever it held.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260428133000, TransactionBehavior.None)]
    public class AddTransitionHistoryToSafetyAlertChecks : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE safety_alert_checks
            ADD COLUMN transition_history LONGTEXT NULL AFTER checks;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE safety_alert_checks
            DROP COLUMN transition_history;
        ");
        }
    }
}
