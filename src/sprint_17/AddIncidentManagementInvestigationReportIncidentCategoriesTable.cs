/*
 * Creates a per-organisation table of incident categories, each with a required name of up to 255
 * characters and an optional TEXT description; rollback drops the table and its rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250717163500)]
public class AddIncidentManagementInvestigationReportIncidentCategoriesTable : Migration
{
    public override void Up()
    {
        // Only name, organisation_id and created_by have no default and cannot be null, so inserts
        // must set them, and status starts at 1 when omitted.
        Create.Table("incident_management_investigation_report_incident_categories")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("name").AsString(255).NotNullable()
            .WithColumn("description").AsCustom("TEXT").Nullable()
            .WithColumn("organisation_id").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsByte().WithDefaultValue(1);
    }

    public override void Down()
    {
        Delete.Table("incident_management_investigation_report_incident_categories");
    }
}
