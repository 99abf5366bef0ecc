/*
 * Creates the incident_management_incident_statuses table, which holds per-organisation status
 * rows with a name, a past-tense name and a position, and drops it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250718120400)]
public class AddIncidentManagementIncidentStatusesTable : Migration
{
    public override void Up()
    {
        // Timestamps default to the database's current time and status defaults to 1, so inserts
        // need only supply the names, position, organisation_id and created_by, while modified_by
        // may stay null.
        Create.Table("incident_management_incident_statuses")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("name").AsString(50).NotNullable()
            .WithColumn("past_tense_name").AsString(100).NotNullable()
            .WithColumn("position").AsInt32().NotNullable()
            .WithColumn("organisation_id").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);
    }

    public override void Down()
    {
        Delete.Table("incident_management_incident_statuses");
    }
}
