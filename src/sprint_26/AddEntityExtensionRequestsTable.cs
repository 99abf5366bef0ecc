/*
 * Creates and drops the entity_extension_requests table, which stores a current and a requested
 * due date for a task or an incident within an organisation. Up runs when migration 251014105900
 * is applied, and Down runs when it is rolled back.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251014105900)]
    public class AddEntityExtensionRequestsTable : Migration
    {
        public override void Up()
        {
            Create.Table("entity_extension_requests")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsCustom("ENUM('Task', 'Incident')").NotNullable()
                .WithColumn("org_id").AsInt32().NotNullable()
                .WithColumn("current_due_date").AsDateTime().NotNullable()
                .WithColumn("requested_ext_date").AsDateTime().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
        }

        public override void Down()
        {
            // Up creates no constraint by this name, so the existence check lets Down run whether
            // or not it is present. If it is present, it is dropped before the table.
            if (Schema.Table("entity_extension_requests").Constraint("fk_entity_extension_requests_org").Exists())
            {
                Delete.ForeignKey("fk_entity_extension_requests_org")
                    .OnTable("entity_extension_requests");
            }
            Delete.Table("entity_extension_requests");
        }
    }
}
