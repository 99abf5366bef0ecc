/*
 * Registers the Training Courses V2 module the same way as the other module migrations. It adds an
 * active acm_modules entry, an organisation_modules row that reuses that entry's id and name, and
 * an 'app-' acm_modules entry with no organisation_modules row. Every insert is guarded by NOT
 * EXISTS, so a repeated Up adds nothing. Its version number is higher than the one on the
 * migration that creates the training_course_v2 tables, so it runs after them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260519120100)]
    public class AddTrainingCourseV2Module : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Training Courses V2',
                   'Training Courses V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Training Courses V2'
                  AND status = 1
            );
        ");

            // Must follow the first insert, which supplies the active row whose id it copies; if
            // that row is missing, nothing is inserted.
            Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   1,
                   0
            FROM acm_modules am
            WHERE am.name = 'Training Courses V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Training Courses V2'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Training Courses V2',
                   'App Training Courses V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Training Courses V2'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // organisation_modules rows go first, then acm_modules rows with either name, whatever
            // their status.
            Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Training Courses V2'
            );
        ");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Training Courses V2',
                'app-Training Courses V2'
            );
        ");
        }
    }
}
