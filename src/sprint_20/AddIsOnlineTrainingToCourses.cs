/*
 * Adds an is_online_training flag to courses, placed after status, then marks every course whose
 * status is 1 as online training. Down drops the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250809111810, TransactionBehavior.Default)]
    public class AddIsOnlineTrainingToCourses : Migration
    {
        public override void Up()
        {
            // Safe updates are turned off because the UPDATE filters on the non-key status column;
            // all other courses keep the default 0.
            Execute.Sql(@"
                ALTER TABLE courses
                ADD COLUMN is_online_training TINYINT(1) NOT NULL DEFAULT 0 AFTER status;

                SET SQL_SAFE_UPDATES = 0;

                UPDATE courses
                SET is_online_training = 1
                WHERE status = 1;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE courses
                DROP COLUMN is_online_training;
            ");
        }
    }
}
