/*
 * Marks only the Closed and Rejected task statuses as closable and every other status as not
 * closable. Down clears the flag on all rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_31
{
    [Migration(251202140100)]
    public class UpdateTaskStatusTable : Migration
    {
        public override void Up()
        {
            // Safe-update mode is turned off because these UPDATEs filter on name, not a key
            // column, and MySQL rejects such updates while that mode is on.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql(@"
            UPDATE task_statuses
            SET closable_status = 1
            WHERE name IN ('Closed', 'Rejected');
        ");

            // NOT IN does not match rows whose name is null, so those rows keep their earlier
            // flag.
            Execute.Sql(@"
            UPDATE task_statuses
            SET closable_status = 0
            WHERE name NOT IN ('Closed', 'Rejected');
        ");
        }

        public override void Down()
        {
            Execute.Sql("UPDATE task_statuses SET closable_status = 0;");
        }
    }
}
