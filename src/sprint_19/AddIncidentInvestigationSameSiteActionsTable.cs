/*
 * Creates the same-site horizontal actions table with the same columns as the different-site
 * table, storing status as a raw TINYINT, and adds foreign keys from created_by and modified_by to
 * users.id. Down removes both keys, then the table. The task_id foreign key comes from a migration
 * with a higher version. On rollback FluentMigrator runs that Down first, so its key is gone
 * before this table is dropped.
 */
using FluentMigrator;

#nullable disable

namespace IncidentReporter.Migrations.Migrations.sprint_19;

[Migration(250803052729)]
public class AddIncidentInvestigationSameSiteActionsTable : Migration
{
    public override void Up()
    {
        // When an insert omits created_on, the database fills it with the current time.
        // modified_on has no default and may be null.
        Create.Table("incident_investigation_horizontal_same_site_actions")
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
            .AsCustom("TINYINT").NotNullable();

        Create.ForeignKey("fk_created_by_user_same_site")
            .FromTable("incident_investigation_horizontal_same_site_actions")
            .ForeignColumn("created_by").ToTable("users")
            .PrimaryColumn("id");

        Create.ForeignKey("fk_modified_by_user_same_site")
            .FromTable("incident_investigation_horizontal_same_site_actions")
            .ForeignColumn("modified_by").ToTable("users")
            .PrimaryColumn("id");
    }

    public override void Down()
    {
        Delete.ForeignKey("fk_created_by_user_same_site").OnTable("incident_investigation_horizontal_same_site_actions");
        Delete.ForeignKey("fk_modified_by_user_same_site").OnTable("incident_investigation_horizontal_same_site_actions");

        Delete.Table("incident_investigation_horizontal_same_site_actions");
    }
}
