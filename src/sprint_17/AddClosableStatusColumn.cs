/*
 * Adds a closable_status flag to task_statuses and marks the existing active Resolved, Closed,
 * Rejected and Stopped statuses as closable; Down drops the column and those flags with it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This migration file is used to add column closable_status to task_statuses table
    /// </summary>
    [Migration(250722174000)]
    public class AddClosableStatusColumn : Migration
    {
        public override void Up()
        {
            // Every existing row first gets 0 from the default. Safe-updates mode is lifted so
            // this name-based UPDATE can run, then set back to 1 afterwards.
            Execute.Sql(@"
            ALTER TABLE task_statuses
            ADD COLUMN closable_status TINYINT(4) NOT NULL DEFAULT '0';

            SET SQL_SAFE_UPDATES = 0;

            UPDATE task_statuses
            SET closable_status = 1
            WHERE name IN ('Resolved', 'Closed', 'Rejected', 'Stopped')
              AND status = 1;

            SET SQL_SAFE_UPDATES = 1;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE task_statuses
            DROP COLUMN closable_status;
        ");
        }
    }
}
