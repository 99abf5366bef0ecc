/*
 * Adds a nullable long-text description column to health_type, and Down drops it, discarding any
 * text stored there.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37;

[Migration(260311171200)]
public class AddDescriptionColumnInHealthType : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE health_type
                ADD COLUMN description LONGTEXT NULL;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE health_type
                DROP COLUMN description;
        ");
    }
}
