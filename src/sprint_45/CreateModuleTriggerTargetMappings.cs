/*
 * Creates the org_module_trigger_target_mappings table and an index on it. Each row holds an
 * organisation, a source module id and a string of up to 255 characters for target module ids,
 * plus a status that defaults to 1 and audit columns whose dates default to the current time. Up
 * and Down both check whether the table exists first, so rerunning either one changes nothing once
 * the table is already in the wanted state.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45;

[Migration(260528140000L)]
public class CreateModuleTriggerTargetMappings : Migration
{
    public override void Up()
    {
        if (!Schema.Table("org_module_trigger_target_mappings").Exists())
        {
            Create.Table("org_module_trigger_target_mappings")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("source_module_id").AsInt32().NotNullable()
                .WithColumn("target_module_ids").AsString(255).NotNullable()
                .WithColumn("description").AsString(500).Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime);

            // The index lists organisation_id before source_module_id, so lookups on the
            // organisation alone, or on the organisation and source module together, can use it.
            Create.Index("IX_org_module_trigger_target_mappings_org_source")
                .OnTable("org_module_trigger_target_mappings")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("source_module_id").Ascending();
        }
    }

    public override void Down()
    {
        if (Schema.Table("org_module_trigger_target_mappings").Exists())
        {
            Delete.Table("org_module_trigger_target_mappings");
        }
    }
}
