/*
 * Moves the start and end dates from training_nominations to courses and adds batch_size and
 * holidays to courses. It also links each nomination to a training_need_identification row through
 * a nullable foreign key.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46;

[Migration(2606030000_00)]
public class UpdateCoursesTable : Migration
{
    public override void Up()
    {
        // The dropped date values are not copied into courses, so that data is gone after Up.
        Execute.Sql(@"
            ALTER TABLE training_nominations
                DROP COLUMN start_date,
                DROP COLUMN end_date,
                ADD COLUMN training_need_identification_id INT(10) UNSIGNED AFTER nomination_status_id,
                ADD CONSTRAINT fk_training_nominations_tni
                    FOREIGN KEY (training_need_identification_id)
                    REFERENCES training_need_identification(id);
        
        
            ALTER TABLE courses
	            ADD COLUMN start_date DATETIME DEFAULT NULL,
                ADD COLUMN end_date DATETIME DEFAULT NULL,
                ADD COLUMN batch_size INT DEFAULT NULL,
                ADD COLUMN holidays LONGTEXT DEFAULT NULL;");
    }

    public override void Down()
    {
        // The foreign key is dropped before its column within the same statement. The restored
        // date columns come back empty, as NULL.
        Execute.Sql(@"
            ALTER TABLE training_nominations
                ADD COLUMN start_date DATETIME DEFAULT NULL,
                ADD COLUMN end_date DATETIME DEFAULT NULL,
                DROP FOREIGN KEY fk_training_nominations_tni,
                DROP COLUMN training_need_identification_id;
        
        
            ALTER TABLE courses
                DROP COLUMN start_date,
                DROP COLUMN end_date,
                DROP COLUMN batch_size,
                DROP COLUMN holidays;");
    }
}
