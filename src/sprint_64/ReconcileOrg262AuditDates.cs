/*
 * Runs AuditDatesReconciler for organisation 262 inside the connection and transaction that
 * Execute.WithConnection provides. Down is empty, so a rollback leaves the reconciled data
 * unchanged.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261124120000)]
    public class ReconcileOrg262AuditDates : Migration
    {
        private const int OrganisationId = 262;

        public override void Up()
        {
            Execute.WithConnection((connection, transaction) =>
            {
                AuditDatesReconciler.Reconcile(connection, transaction, OrganisationId);
            });
        }

        public override void Down()
        {
        }
    }
}
