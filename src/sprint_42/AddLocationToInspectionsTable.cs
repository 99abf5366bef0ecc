/*
 * Adds a nullable location column of up to 200 characters to inspections, so existing rows start
 * with NULL. Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260508142500, TransactionBehavior.Default)]
public class AddLocationToInspectionsTable : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE inspections
                ADD location VARCHAR(200) NULL;");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE inspections
                DROP COLUMN IF EXISTS location;");
    }
}
