/*
 * Creates module_assigned_to_preferences, which links an organisation and module to optional
 * assigned and inform-to role or user ids. The fluent API builds the table. Raw SQL then makes
 * modified_on a self-updating timestamp and adds a check that at least one of the four role or
 * user columns is set. Down drops the check before the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250710114501)]
public class _250710114501_CreateModuleAssignedToPreferencesTable : Migration
{
    public override void Up()
    {
        Create.Table("module_assigned_to_preferences")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("organisation_id").AsInt32().NotNullable()
            .WithColumn("acm_module_id").AsInt32().NotNullable()

            // Nullable role/user assignment
            .WithColumn("acm_role_id").AsInt32().Nullable()
            .WithColumn("user_id").AsInt32().Nullable()

            // Nullable inform preferences
            .WithColumn("inform_to_acm_role_id").AsInt32().Nullable()
            .WithColumn("inform_to_user_id").AsInt32().Nullable()

            .WithColumn("status").AsByte().WithDefaultValue(1)
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().Nullable()
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("modified_by").AsInt32().Nullable();
            
        // The fluent definition leaves modified_on as a plain nullable DateTime, so this MODIFY
        // sets it to the current time on insert and on every update.
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                ALTER TABLE `module_assigned_to_preferences`
                MODIFY `modified_on` DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP;
                SET SQL_SAFE_UPDATES = 1;
            ");
            
        // For example, a row that sets only organisation_id and acm_module_id is rejected, because
        // all four role and user columns are null.
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                ALTER TABLE `module_assigned_to_preferences`
                ADD CONSTRAINT `chk_role_or_user_not_null` 
                CHECK (
                    `acm_role_id` IS NOT NULL OR 
                    `user_id` IS NOT NULL OR 
                    `inform_to_acm_role_id` IS NOT NULL OR 
                    `inform_to_user_id` IS NOT NULL
                );
                SET SQL_SAFE_UPDATES = 1;
            ");
    }

    public override void Down()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                ALTER TABLE `module_assigned_to_preferences` DROP CHECK `chk_role_or_user_not_null`;
                SET SQL_SAFE_UPDATES = 1;
            ");
        Delete.Table("module_assigned_to_preferences");
    }
}
