/*
 * Adds nullable schedule_confirmed_by and schedule_confirmed_on columns to batch_participants,
 * right after participant_course_status and in that order. The second AFTER clause can name the
 * first column because MySQL applies the clauses of one ALTER TABLE in sequence. Down drops both
 * columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260807140000)]
    public class AddScheduleConfirmedByColumnInBatchParticipantsTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE batch_participants
            ADD COLUMN schedule_confirmed_by INT(10) UNSIGNED NULL DEFAULT NULL AFTER participant_course_status,
            ADD COLUMN schedule_confirmed_on DATETIME NULL DEFAULT NULL AFTER schedule_confirmed_by;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE batch_participants
            DROP COLUMN schedule_confirmed_by,
            DROP COLUMN schedule_confirmed_on;
        ");
        }
    }
}
