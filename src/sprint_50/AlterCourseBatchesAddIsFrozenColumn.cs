/*
 * Adds an is_frozen flag to course_batches; Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_50
{
    [Migration(260713200000)]
    public class AlterCourseBatchesAddIsFrozenColumn : Migration
    {
        public override void Up()
        {
            // NOT NULL with DEFAULT 0, so every existing batch starts at 0, and inserts that omit
            // the column also get 0.
            Execute.Sql(@"
            ALTER TABLE course_batches 
            ADD COLUMN is_frozen TINYINT(1) NOT NULL DEFAULT 0;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE course_batches 
            DROP COLUMN is_frozen;
        ");
        }
    }
}
