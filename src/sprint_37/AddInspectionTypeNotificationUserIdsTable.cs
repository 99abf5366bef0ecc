/*
 * Creates inspection_type_notification_user_ids with the same layout as the role_ids table,
 * holding one integer user_ids value per row for an organisation and an inspection type. Status
 * defaults to 1 and both audit user columns may be NULL. Down drops the table and every row stored
 * in it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260325032800)]
    public class AddInspectionTypeNotificationUserIdsTable : Migration
    {
        public override void Up()
        {
            Create.Table("inspection_type_notification_user_ids")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("inspection_type_id").AsInt32().NotNullable()
                .WithColumn("user_ids").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsBoolean().Nullable().WithDefaultValue(1);

            // Redefines modified_on in MySQL so the server stamps it on each update, not only when
            // the row is inserted.
            Execute.Sql(@"ALTER TABLE inspection_type_notification_user_ids 
                  MODIFY COLUMN modified_on DATETIME 
                  DEFAULT CURRENT_TIMESTAMP 
                  ON UPDATE CURRENT_TIMESTAMP;");
        }

        public override void Down()
        {
            Delete.Table("inspection_type_notification_user_ids");
        }
    }
}
