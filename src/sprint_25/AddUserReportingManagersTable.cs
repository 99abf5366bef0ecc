/*
 * Creates users_reporting_managers, a per-organisation table that pairs a user with the user who
 * is their reporting manager. It adds foreign keys to organisations and users, and indexes on both
 * user columns. Down drops these objects in reverse order of creation. FluentMigrator runs
 * migrations in ascending version order, so this one runs before the module migration with the
 * larger number.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_25;

[Migration(251008132700)]
public class AddUserReportingManagersTable : Migration
{
    public override void Up()
    {
        Create.Table("users_reporting_managers")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("org_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("reporting_manager_user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("updated_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("updated_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

        Create.ForeignKey("fk_urm_organisation")
            .FromTable("users_reporting_managers").ForeignColumn("org_id")
            .ToTable("organisations").PrimaryColumn("id");

        Create.ForeignKey("fk_urm_user")
            .FromTable("users_reporting_managers").ForeignColumn("user_id")
            .ToTable("users").PrimaryColumn("id");

        // Both user columns point at users.id, so each foreign key needs its own name.
        Create.ForeignKey("fk_urm_reporting_manager")
            .FromTable("users_reporting_managers").ForeignColumn("reporting_manager_user_id")
            .ToTable("users").PrimaryColumn("id");

        // Separate indexes let queries look up a user's managers and a manager's reports.
        Create.Index("idx_urm_user_id")
            .OnTable("users_reporting_managers").OnColumn("user_id").Ascending()
            .WithOptions().NonClustered();

        Create.Index("idx_urm_reporting_manager_user_id")
            .OnTable("users_reporting_managers").OnColumn("reporting_manager_user_id").Ascending()
            .WithOptions().NonClustered();
    }

    public override void Down()
    {
        // Indexes and foreign keys are dropped before the table that holds them.
        Delete.Index("idx_urm_reporting_manager_user_id").OnTable("users_reporting_managers");
        Delete.Index("idx_urm_user_id").OnTable("users_reporting_managers");
        Delete.ForeignKey("fk_urm_reporting_manager").OnTable("users_reporting_managers");
        Delete.ForeignKey("fk_urm_user").OnTable("users_reporting_managers");
        Delete.ForeignKey("fk_urm_organisation").OnTable("users_reporting_managers");
        Delete.Table("users_reporting_managers");
    }
}
