/*
 * Adds a nullable position column to ptw_statuses and fills it with a fixed order for 22 known
 * status names; Down drops the column and that order with it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250904122800)]
    public class AddPositionToPtwStatuses : Migration
    {
        public override void Up()
        {
            // Nullable because existing rows have no value when the column is added, and any
            // status whose name is not listed below keeps NULL.
            Alter.Table("ptw_statuses")
                .AddColumn("position")
                .AsInt32()
                .Nullable();

            // Turns off MySQL safe-update mode for the session, which can otherwise reject an
            // UPDATE whose WHERE clause does not filter on a key column, as these filter on name.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // Each statement matches one name exactly, e.g. the row named 'Issued' gets 2; rows
            // sharing a name all get the same position.
            Execute.Sql(@"
            UPDATE ptw_statuses SET position = 1 WHERE name = 'Approved';
            UPDATE ptw_statuses SET position = 2 WHERE name = 'Issued';
            UPDATE ptw_statuses SET position = 3 WHERE name = 'Requested';
            UPDATE ptw_statuses SET position = 4 WHERE name = 'Reviewed';
            UPDATE ptw_statuses SET position = 5 WHERE name = 'Rejected';
            UPDATE ptw_statuses SET position = 6 WHERE name = 'Closed';
            UPDATE ptw_statuses SET position = 7 WHERE name = 'Cancelled';
            UPDATE ptw_statuses SET position = 8 WHERE name = 'ReApproved';
            UPDATE ptw_statuses SET position = 9 WHERE name = 'ExtRequested';
            UPDATE ptw_statuses SET position = 10 WHERE name = 'ExtIssued';
            UPDATE ptw_statuses SET position = 11 WHERE name = 'ExtReviewed';
            UPDATE ptw_statuses SET position = 12 WHERE name = 'ExtApproved';
            UPDATE ptw_statuses SET position = 13 WHERE name = 'ExtRejected';
            UPDATE ptw_statuses SET position = 14 WHERE name = 'ValidationRequested';
            UPDATE ptw_statuses SET position = 15 WHERE name = 'ValidationRejected';
            UPDATE ptw_statuses SET position = 16 WHERE name = 'TemporarilySuspended';
            UPDATE ptw_statuses SET position = 17 WHERE name = 'ValidationIssued';
            UPDATE ptw_statuses SET position = 18 WHERE name = 'ValidationApproved';
            UPDATE ptw_statuses SET position = 19 WHERE name = 'PendingClosure';
            UPDATE ptw_statuses SET position = 20 WHERE name = 'StartWork';
            UPDATE ptw_statuses SET position = 21 WHERE name = 'RequestAgain';
            UPDATE ptw_statuses SET position = 22 WHERE name = 'Abandoned';
        ");
        }

        public override void Down()
        {
            Delete.Column("position")
                .FromTable("ptw_statuses");
        }
    }
}
