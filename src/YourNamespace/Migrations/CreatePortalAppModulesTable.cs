/*
 * Creates acm_app_modules_lookup, which pairs a portal module id with an app module id and adds
 * audit columns and an active flag, with a foreign key from the portal module id to
 * organisation_modules; rollback drops the table.
 */
using FluentMigrator;
namespace YourNamespace.Migrations;

[Migration(202507011200)]
public class CreatePortalAppModulesTable : Migration{
    public override void Up()
    {
        // Both timestamps default to the current time and status defaults to true, so inserts need
        // only the two module ids, created_by and modified_by, and acm_app_module_id has no
        // foreign key.
        Create.Table("acm_app_modules_lookup")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("acm_portal_module_id").AsInt32().NotNullable()
            .WithColumn("acm_app_module_id").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by").AsInt32().NotNullable()
            .WithColumn("status").AsBoolean().NotNullable().WithDefaultValue(true);

        // Add Foreign Key
        Create.ForeignKey("FK_portal_app_modules_portal_module_id")
            .FromTable("acm_app_modules_lookup").ForeignColumn("acm_portal_module_id")
            .ToTable("organisation_modules").PrimaryColumn("id");
    }

    public override void Down()
    {
        // Dropping the table also removes its foreign key, so no separate delete is needed.
        Delete.Table("acm_app_modules_lookup");
    }
}
