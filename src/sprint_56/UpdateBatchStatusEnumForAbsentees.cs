/*
 * Adds ABSENTEE to the course_batches.batch_status ENUM and moves flagged batches into it;
 * rollback moves those batches to PLANNED and removes the value.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_56;

[Migration(260825090551)]
public class UpdateBatchStatusEnumForAbsentees : Migration
{
    public override void Up()
    {
        // This step depends on is_absentees_batch from migration 260819175000. The ENUM must be
        // widened before the UPDATE can store ABSENTEE.
        Execute.Sql(@"
            -- 1. Modify the ENUM to include the new 'ABSENTEE' status
            ALTER TABLE course_batches 
            MODIFY COLUMN batch_status ENUM('DRAFT', 'COMPLETED', 'PLANNED', 'STOPPED', 'PENDING', 'ABSENTEE') NOT NULL;

            -- 2. Data Migration: Convert existing dummy batches to the new state
            UPDATE course_batches
            SET batch_status = 'ABSENTEE'
            WHERE is_absentees_batch = 1 
              AND batch_status != 'COMPLETED';
        ");
    }

    public override void Down()
    {
        // Earlier statuses are not recorded, so every ABSENTEE row becomes PLANNED regardless of
        // what it held before Up. The UPDATE must come before the ALTER so that no row holds a
        // value the narrowed ENUM lacks.
        Execute.Sql(@"
            -- 1. Revert the data back to PLANNED for any batches that were still in Draft
            UPDATE course_batches
            SET batch_status = 'PLANNED'
            WHERE batch_status = 'ABSENTEE';

            -- 2. Remove the ABSENTEE option from the ENUM
            ALTER TABLE course_batches 
            MODIFY COLUMN batch_status ENUM('DRAFT', 'COMPLETED', 'PLANNED', 'STOPPED', 'PENDING') NOT NULL;
        ");
    }
}
