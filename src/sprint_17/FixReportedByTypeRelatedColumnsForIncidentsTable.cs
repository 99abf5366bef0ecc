/*
 * Widens incidents.company_name and contact_name from 100 to 255 characters and keeps both
 * nullable. Down narrows them back to 100, so longer values stored in the meantime would no longer
 * fit.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(20250710122506)]
public class FixReportedByTypeRelatedColumnsForIncidentsTable : Migration
{
    public override void Up()
    {
        Alter.Column("company_name").OnTable("incidents")
                 .AsString(255).Nullable();

        Alter.Column("contact_name").OnTable("incidents")
             .AsString(255).Nullable();
    }

    public override void Down()
    {
        Alter.Column("company_name").OnTable("incidents")
                 .AsString(100).Nullable();

        Alter.Column("contact_name").OnTable("incidents")
             .AsString(100).Nullable();
    }
}
