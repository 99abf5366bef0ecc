/*
 * Lets pssr_requests.location hold null, and rollback restores the NOT NULL rule, keeping the TEXT
 * type both ways.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250723100600)]
public class ModifyLocationColumnInPssrRequests : Migration
{
    public override void Up()
    {
        Alter.Column("location")
            .OnTable("pssr_requests")
            .AsCustom("TEXT")
            .Nullable();
    }

    public override void Down()
    {
        // The TEXT type is repeated because altering a column redefines it whole.
        Alter.Column("location")
            .OnTable("pssr_requests")
            .AsCustom("TEXT")
            .NotNullable();
    }
}
