/*
 * Adds a nullable attendance column to batch_participants and batch_contractor_participants; Down
 * drops it from both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_51
{
    [Migration(260720140000)]
    public class AlterBatchParticipantsAddAttendanceColumns : Migration
    {
        public override void Up()
        {
            // The ENUM limits values to 'Present' and 'Absent'. Existing rows get NULL, so
            // unrecorded attendance is NULL rather than either value.
            Execute.Sql(@"
            ALTER TABLE batch_participants
            ADD COLUMN attendance ENUM('Present', 'Absent') default NULL;

            ALTER TABLE batch_contractor_participants
            ADD COLUMN attendance ENUM('Present', 'Absent') default NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE batch_participants 
            DROP COLUMN attendance;

            ALTER TABLE batch_contractor_participants
            DROP COLUMN attendance;
        ");
        }
    }
}
