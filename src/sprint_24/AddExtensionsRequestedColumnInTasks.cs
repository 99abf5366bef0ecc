/*
 * Adds an integer extensions_requested column to tasks on upgrade and removes it on rollback.
 */
using FluentMigrator;
using FluentMigrator.Builders.Alter.Table;
using FluentMigrator.Builders.Create.Table;

namespace IncidentReporter.Migrations.Migrations.sprint_24;

[Migration(250926101015)]
public class AddExtensionsRequestedColumnInTasks : Migration
{
    public override void Up()
    {
        // The default of 0 fills existing rows, which NOT NULL would otherwise reject.
        Alter.Table("tasks")
            .AddColumn("extensions_requested")
                .AsInt32()
                .NotNullable()
                .WithDefaultValue(0);
    }

    public override void Down()
    {
        Delete.Column("extensions_requested")
            .FromTable("tasks");
    }
}
