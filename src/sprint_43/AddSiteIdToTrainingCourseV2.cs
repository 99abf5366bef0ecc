/*
 * Adds a required, indexed site_id column to training_course_v2, placed right after
 * organisation_id, in one ALTER TABLE. Down drops the index and the column together.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43;

[Migration(260521150000)]
public class AddSiteIdToTrainingCourseV2 : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE training_course_v2
                ADD COLUMN site_id INT UNSIGNED NOT NULL AFTER organisation_id,
                ADD INDEX idx_training_course_v2_site_id (site_id);
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE training_course_v2
                DROP INDEX idx_training_course_v2_site_id,
                DROP COLUMN site_id;
        ");
    }
}
