/*
 * Creates a standalone status lookup table with name, description and position columns plus audit
 * fields and no foreign keys, so Down can drop it in one step.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250613171501)]
public class AddVisitorRequestStatusTable : Migration
{
    public override void Up()
    {
        Create.Table("visitor_request_status")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("name").AsString(100).NotNullable()
            .WithColumn("past_tense_name").AsString(100).Nullable()
            .WithColumn("status_description").AsString(200).Nullable()
            .WithColumn("position").AsInt32().Nullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
            .WithColumn("created_by").AsInt32().Nullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsByte().WithDefaultValue(1);
    }

    public override void Down()
    {
        Delete.Table("visitor_request_status");
    }
}
