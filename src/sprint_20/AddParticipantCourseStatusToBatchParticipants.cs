/*
 * Adds a Planned/Completed course status to batch_participants and marks every participant already
 * in the table as Completed. Rows inserted afterwards default to Planned.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250818163501, TransactionBehavior.Default)]
    public class AddParticipantCourseStatusToBatchParticipants : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE batch_participants
                ADD COLUMN participant_course_status ENUM('Planned', 'Completed') NOT NULL DEFAULT 'Planned';
            ");

            // The UPDATE below has no WHERE clause, and MySQL rejects that while SQL_SAFE_UPDATES
            // is on. The setting is turned off only around that statement.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
                UPDATE batch_participants
                SET participant_course_status = 'Completed';
            ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE batch_participants
                DROP COLUMN participant_course_status;
            ");
        }
    }
}
