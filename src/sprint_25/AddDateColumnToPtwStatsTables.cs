/*
 * Adds a nullable date column to active_ptw_stats on upgrade and drops it on rollback.
 */
using FluentMigrator;
using FluentMigrator.Builders.Alter.Table;
using FluentMigrator.Builders.Create.Table;

namespace IncidentReporter.Migrations.Migrations.sprint_25;

[Migration(251014101121)]
public class AddDateColumnToPtwStatsTables: Migration
{
    public override void Up()
    {
        // Being nullable, it needs no default, and existing rows simply hold null dates.
        Alter.Table("active_ptw_stats")
            .AddColumn("date")
                .AsDate()
                .Nullable();
    }

    public override void Down()
    {
        Delete.Column("date")
            .FromTable("active_ptw_stats");
    }
}
