/*
 * Adds a nullable unsigned integer created_by column after created_on in ppe_issues, and Up skips
 * the add if the column already exists; Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45;

[Migration(260528150000L)]
public class AddCreatedByToPpeIssues : Migration
{
    public override void Up()
    {
        Execute.Sql(
            @"
            ALTER TABLE ppe_issues
            ADD COLUMN IF NOT EXISTS created_by INT UNSIGNED NULL AFTER created_on;
        ");
    }

    public override void Down()
    {
        Execute.Sql(
            @"
            ALTER TABLE ppe_issues
            DROP COLUMN created_by;
        ");
    }
}
