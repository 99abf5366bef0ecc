/*
 * Creates an organisation-scoped list of injury treatment names with audit columns; Down drops the
 * whole table together with its rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250802195900)]
public class AddIncidentManagementIncidentInjuryTreatmentsTable : Migration
{
    public override void Up()
    {
        Create.Table("incident_management_incident_injury_treatments")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("name").AsString(255).NotNullable()
            .WithColumn("organisation_id").AsInt32().NotNullable()
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);
    }

    public override void Down()
    {
        Delete.Table("incident_management_incident_injury_treatments");
    }
}
