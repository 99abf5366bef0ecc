/*
 * Adds two NOT NULL flags, is_pre_training_quiz_released and is_post_training_quiz_released, to
 * course_batches in a single ALTER, so existing rows get 0; rollback drops both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_57
{
    [Migration(260827110000)]
    public class AddQuizReleasedFlagsToCourseBatches : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE course_batches
                ADD COLUMN is_pre_training_quiz_released TINYINT(1) NOT NULL DEFAULT 0,
                ADD COLUMN is_post_training_quiz_released TINYINT(1) NOT NULL DEFAULT 0;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE course_batches
                DROP COLUMN is_pre_training_quiz_released,
                DROP COLUMN is_post_training_quiz_released;
        ");
        }
    }
}
