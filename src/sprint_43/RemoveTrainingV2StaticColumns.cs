/*
 * Drops the name and date columns from four training v2 tables. Down adds them back with defaults
 * but cannot restore their data.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43;

[Migration(260522180000)]
public class RemoveTrainingV2StaticColumns : Migration
{
    public override void Up()
    {
        // IF EXISTS on each drop lets Up run again without failing on a column that is already
        // gone.
        Execute.Sql(@"
            ALTER TABLE training_course_v2
                DROP COLUMN IF EXISTS course_name;
        ");

        Execute.Sql(@"
            ALTER TABLE training_tni_v2
                DROP COLUMN IF EXISTS tni_name,
                DROP COLUMN IF EXISTS start_date,
                DROP COLUMN IF EXISTS end_date;
        ");

        Execute.Sql(@"
            ALTER TABLE training_nominations_v2
                DROP COLUMN IF EXISTS nomination_name,
                DROP COLUMN IF EXISTS start_date,
                DROP COLUMN IF EXISTS end_date;
        ");

        Execute.Sql(@"
            ALTER TABLE training_register_v2
                DROP COLUMN IF EXISTS training_register_name,
                DROP COLUMN IF EXISTS start_date,
                DROP COLUMN IF EXISTS end_date;
        ");
    }

    public override void Down()
    {
        // The re-added columns are NOT NULL with defaults, so existing rows get an empty name, the
        // time of the migration as start_date, and NULL for end_date. Each AFTER clause needs
        // category_id to exist on the table.
        Execute.Sql(@"
            ALTER TABLE training_course_v2
                ADD COLUMN course_name VARCHAR(255) NOT NULL DEFAULT '' AFTER category_id;
        ");

        // start_date is placed after the name column added in the same statement, which works
        // because the clauses apply in order.
        Execute.Sql(@"
            ALTER TABLE training_tni_v2
                ADD COLUMN tni_name VARCHAR(255) NOT NULL DEFAULT '' AFTER category_id,
                ADD COLUMN start_date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER tni_name,
                ADD COLUMN end_date DATETIME NULL AFTER start_date;
        ");

        Execute.Sql(@"
            ALTER TABLE training_nominations_v2
                ADD COLUMN nomination_name VARCHAR(255) NOT NULL DEFAULT '' AFTER category_id,
                ADD COLUMN start_date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER nomination_name,
                ADD COLUMN end_date DATETIME NULL AFTER start_date;
        ");

        Execute.Sql(@"
            ALTER TABLE training_register_v2
                ADD COLUMN training_register_name VARCHAR(255) NOT NULL DEFAULT '' AFTER category_id,
                ADD COLUMN start_date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER training_register_name,
                ADD COLUMN end_date DATETIME NULL AFTER start_date;
        ");
    }
}
