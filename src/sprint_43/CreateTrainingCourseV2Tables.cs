/*
 * Creates the Training Courses V2 tables: training_course_v2 for courses, and
 * training_course_checks_v2 for their checks and transition history. Down drops both tables. Both
 * are InnoDB with utf8 and use IF NOT EXISTS, so an existing table is left as it is.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260519120000)]
    public class CreateTrainingCourseV2Tables : Migration
    {
        public override void Up()
        {
            // No foreign keys are declared, so the database does not check that organisation_id,
            // category_id or course_state_type_id point at existing rows; the indexes only speed
            // up lookups. The uid index is not unique, so duplicate uids are accepted.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_course_v2 (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                course_name VARCHAR(255) NOT NULL,
                course_state VARCHAR(500) NOT NULL,
                course_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_course_v2_uid (uid),
                INDEX idx_training_course_v2_org_id (organisation_id),
                INDEX idx_training_course_v2_category_id (category_id),
                INDEX idx_training_course_v2_state_type (course_state_type_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");

            // course_id is INT UNSIGNED like training_course_v2.id, but with no foreign key,
            // deleting a course leaves its checks rows in place.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_course_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                course_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                transition_history LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_course_checks_v2_course_id (course_id),
                INDEX idx_training_course_checks_v2_org_id (organisation_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Both tables and their data are removed; IF EXISTS lets Down succeed when either
            // table is already gone.
            Execute.Sql("DROP TABLE IF EXISTS training_course_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS training_course_v2;");
        }
    }
}
