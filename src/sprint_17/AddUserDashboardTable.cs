/*
 * Creates user_dashboards, which stores named dashboards for each user along with a free-text
 * preference value and audit columns. A foreign key ties user_id to users.id with no cascade rule,
 * so a user who still has dashboards cannot be deleted.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250710112506)]
public class AddUserDashboardTable : Migration
{
    public override void Up()
    {
        Create.Table("user_dashboards")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("dashboard_name").AsString(255).NotNullable()
            .WithColumn("dashboard_preference").AsCustom("TEXT").Nullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
            .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("status").AsByte().WithDefaultValue(1);

        // Foreign key constraint for user_id
        Create.ForeignKey()
            .FromTable("user_dashboards").ForeignColumn("user_id")
            .ToTable("users").PrimaryColumn("id");
    }

    public override void Down()
    {
        // Dropping the table also drops the foreign key defined on it, so no separate constraint
        // removal is needed.
        Delete.Table("user_dashboards");
    }
}
