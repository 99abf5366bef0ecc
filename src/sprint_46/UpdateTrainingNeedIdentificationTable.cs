/*
 * Adds two nullable TINYINT progress columns, batch_scheduling_status and
 * attendee_allocation_status, to training_need_identification, and drops both on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260605120000)]
    public class UpdateTrainingNeedIdentificationTable : Migration
    {
        public override void Up()
        {
            // Both columns default to NULL, so existing rows read as the NULL case; what each code
            // means is recorded in the database column comments.
            Execute.Sql(@"
            ALTER TABLE training_need_identification
                ADD COLUMN batch_scheduling_status TINYINT DEFAULT NULL 
                    COMMENT 'NULL=Feature Not Used, 0=Pending, 1=Processing, 2=Completed, 3=Failed',
                ADD COLUMN attendee_allocation_status TINYINT DEFAULT NULL 
                    COMMENT 'NULL=Not Started, 0=Pending, 1=Processing, 2=Completed, 3=Failed';");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE training_need_identification
                DROP COLUMN batch_scheduling_status,
                DROP COLUMN attendee_allocation_status;");
        }
    }
}
