/*
 * Creates a two-level notification store. Each module_notifications row records one notification
 * event for an entity and module in an organisation, with its channel type and link. Each
 * user_module_notifications row fans that event out to one user, with the rendered body and a read
 * flag. Cascading foreign keys tie both tables to organisations, tie child rows to users, and tie
 * child rows to their parent event. Down drops the child table first, because its foreign key
 * references the parent table.
 */
using System.Data;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22;

/// <summary>
/// Because this version number is lower, it sorts and runs before the attachments ENUM migration.
/// </summary>
[Migration(250828131245)]
public class AddUserModuleNotification : Migration
{
    /// <summary>
    /// The parent table is created before the child table because the child's foreign key must
    /// reference an existing table. Both tables default status to 1 and created_on and modified_on
    /// to the current time, while created_by and modified_by must always be supplied.
    /// </summary>
    public override void Up()
    {
        // === TABLE 1: module_notifications (parent) ===
      Create.Table("module_notifications")
          .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
          .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
          .WithColumn("entity_id").AsInt32().NotNullable()
          .WithColumn("acm_module_id").AsInt32().NotNullable()
          .WithColumn("notification_type")
              .AsCustom("ENUM('PushNotification','Email','Whatsapp')")
              .NotNullable()
          .WithColumn("view_link").AsString(255).Nullable()
          .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
          .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
          .WithColumn("created_by").AsInt32().NotNullable()
          .WithColumn("modified_by").AsInt32().NotNullable()
          .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();

        // Foreign key
        Create.ForeignKey("fk_module_notifications_org")
            .FromTable("module_notifications").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id")
            .OnDeleteOrUpdate(Rule.Cascade);

        // Indexes
        Create.Index("idx_org_module")
            .OnTable("module_notifications")
            .OnColumn("organisation_id").Ascending()
            .OnColumn("acm_module_id").Ascending();

        // Serves lookups of every notification raised for one entity within an organisation, with
        // organisation_id leading as in the other composite indexes.
        Create.Index("idx_org_entity")
            .OnTable("module_notifications")
            .OnColumn("organisation_id").Ascending()
            .OnColumn("entity_id").Ascending();

        // A single-column index on status, so rows can be filtered by status without scanning the
        // table.
        Create.Index("idx_status")
            .OnTable("module_notifications")
            .OnColumn("status").Ascending();

        // === TABLE 2: user_module_notifications (child) ===
        Create.Table("user_module_notifications")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("module_notification_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("notification_body").AsCustom("TEXT").NotNullable()
            .WithColumn("is_read").AsByte().WithDefaultValue(0).NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_by").AsInt32().NotNullable()
            .WithColumn("status").AsByte().WithDefaultValue(1).NotNullable();
        // Deleting a parent notification removes every per-user delivery row for it in the same
        // statement.
        Create.ForeignKey("fk_umn_module_notification")
      .FromTable("user_module_notifications").ForeignColumn("module_notification_id")
      .ToTable("module_notifications").PrimaryColumn("id")
      .OnDeleteOrUpdate(Rule.Cascade);

        // The organisation link is repeated on the child table so per-user queries can filter by
        // organisation without joining the parent table. MySQL requires this column's type to
        // match the referenced id column.
        Create.ForeignKey("fk_umn_org")
            .FromTable("user_module_notifications").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id")
            .OnDeleteOrUpdate(Rule.Cascade);

        // Deleting a user cascades to that user's delivery rows, but the parent event rows remain.
        Create.ForeignKey("fk_umn_user")
            .FromTable("user_module_notifications").ForeignColumn("user_id")
            .ToTable("users").PrimaryColumn("id")
            .OnDeleteOrUpdate(Rule.Cascade);

        // Indexes for delivery
        Create.Index("idx_org_user")
            .OnTable("user_module_notifications")
            .OnColumn("organisation_id").Ascending()
            .OnColumn("user_id").Ascending();

        // MySQL index names only need to be unique within one table, so this name can also appear
        // on module_notifications.
        Create.Index("idx_org_module")
            .OnTable("user_module_notifications")
            .OnColumn("organisation_id").Ascending()
            .OnColumn("module_notification_id").Ascending();

        // Supports per-user unread lookups: user_id narrows to one user, then is_read (default 0)
        // splits read rows from unread ones.
        Create.Index("idx_user_read")
            .OnTable("user_module_notifications")
            .OnColumn("user_id").Ascending()
            .OnColumn("is_read").Ascending();

        // Covers lookups by parent id alone, which is what the parent-delete cascade and joins
        // from module_notifications search on.
        Create.Index("idx_module")
            .OnTable("user_module_notifications")
            .OnColumn("module_notification_id").Ascending();
    }

    public override void Down()
    {
        // The child table has to go first, since fk_umn_module_notification would otherwise block
        // dropping the parent table.
        Delete.Table("user_module_notifications");
        Delete.Table("module_notifications");
    }
}
