/*
 * Creates inspection_type_notification_role_ids, where each row ties one integer role_ids value to
 * an organisation and an inspection type, and Down drops the table along with its rows.
 * FluentMigrator runs migrations in ascending version order, so this one runs after the user_ids
 * table migration, whose number is lower.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260325036810)]
    public class AddInspectionTypeNotificationRoleIdsTable : Migration
    {
        public override void Up()
        {
            Create.Table("inspection_type_notification_role_ids")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("inspection_type_id").AsInt32().NotNullable()
                .WithColumn("role_ids").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsBoolean().Nullable().WithDefaultValue(1);

            // The fluent default fills modified_on only on insert; this MySQL redefinition also
            // refreshes it on every row update.
            Execute.Sql(@"ALTER TABLE inspection_type_notification_role_ids 
                  MODIFY COLUMN modified_on DATETIME 
                  DEFAULT CURRENT_TIMESTAMP 
                  ON UPDATE CURRENT_TIMESTAMP;");
        }

        public override void Down()
        {
            Delete.Table("inspection_type_notification_role_ids");
        }
    }
}
