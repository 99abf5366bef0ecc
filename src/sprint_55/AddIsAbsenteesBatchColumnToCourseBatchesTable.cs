/*
 * Adds the NOT NULL flag is_absentees_batch to course_batches, so every existing row gets 0;
 * migration 260825090551 later reads this flag to move batches to ABSENTEE.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_55;

[Migration(260819175000)]
public class AddIsAbsenteesBatchColumnToCourseBatchesTable : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE course_batches
            ADD COLUMN is_absentees_batch TINYINT(1) NOT NULL DEFAULT 0;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE course_batches
            DROP COLUMN is_absentees_batch;
        ");
    }
}
