/*
 * Replaces the INPROGRESS batch status with a new DRAFT status in course_batches.batch_status,
 * keeping PLANNED as the default.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250809181515, TransactionBehavior.Default)]
    public class AlterCourseBatchesAddDraftRemoveInprogress : Migration
    {
        public override void Up()
        {
            // Rows are moved from INPROGRESS to STOPPED before the column is redefined, so no row
            // holds a value the new list drops. Safe updates are off because the filter uses the
            // non-key batch_status column.
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            /* 1) Update INPROGRESS → STOPPED status for batches */
            UPDATE course_batches
            SET batch_status = 'STOPPED'
            WHERE batch_status = 'INPROGRESS';

            /* 2) Add DRAFT status for batch */
            ALTER TABLE course_batches
            MODIFY COLUMN batch_status
            ENUM('DRAFT','COMPLETED','PLANNED','STOPPED') NOT NULL DEFAULT 'PLANNED';

            SET SQL_SAFE_UPDATES = 1;
        ");
        }

        public override void Down()
        {
            // DRAFT rows fall back to PLANNED before DRAFT is removed. Batches that Up moved to
            // STOPPED stay STOPPED.
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            UPDATE course_batches
            SET batch_status = 'PLANNED'
            WHERE batch_status = 'DRAFT';

            ALTER TABLE course_batches
            MODIFY COLUMN batch_status
            ENUM('INPROGRESS','COMPLETED','PLANNED','STOPPED') NOT NULL DEFAULT 'PLANNED';

            SET SQL_SAFE_UPDATES = 1;
        ");
        }
    }
}
