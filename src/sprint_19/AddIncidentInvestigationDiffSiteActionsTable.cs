/*
 * Creates the table for different-site horizontal actions, where each row ties a task to an
 * investigation and carries audit columns and a status byte. It then adds foreign keys from
 * created_by and modified_by to users.id, and Down removes the two keys and then the table. No key
 * on task_id is made here; a migration with a higher version adds it.
 */
using FluentMigrator;

#nullable disable

namespace IncidentReporter.Migrations.Migrations.sprint_19;

[Migration(250801171106)]
public class AddIncidentInvestigationDiffSiteActionsTable : Migration
{
    public override void Up()
    {
        // created_by and modified_by use AsCustom to emit INT UNSIGNED directly. modified_by is
        // NOT NULL with no default, so every insert must supply it, while modified_on stays null
        // until it is set.
        Create.Table("incident_investigation_horizontal_different_site_actions")
            .WithColumn("id")
            .AsInt32()
            .PrimaryKey()
            .Identity()
            .WithColumn("investigation_id")
            .AsInt32().NotNullable()
            .WithColumn("task_id")
            .AsInt32().NotNullable()
            .WithColumn("created_by")
            .AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on")
            .AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by")
            .AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("modified_on")
            .AsDateTime().Nullable()
            .WithColumn("status")
            .AsByte().NotNullable();

        Create.ForeignKey("fk_created_by_user_diff_site")
            .FromTable("incident_investigation_horizontal_different_site_actions")
            .ForeignColumn("created_by").ToTable("users")
            .PrimaryColumn("id");

        Create.ForeignKey("fk_modified_by_user_diff_site")
            .FromTable("incident_investigation_horizontal_different_site_actions")
            .ForeignColumn("modified_by").ToTable("users")
            .PrimaryColumn("id");
    }

    public override void Down()
    {
        // Both keys are dropped before the table they belong to is deleted, undoing Up in reverse
        // order.
        Delete.ForeignKey("fk_modified_by_user_diff_site").OnTable("incident_investigation_horizontal_different_site_actions");
        Delete.ForeignKey("fk_created_by_user_diff_site").OnTable("incident_investigation_horizontal_different_site_actions");

        Delete.Table("incident_investigation_horizontal_different_site_actions");
    }
}
