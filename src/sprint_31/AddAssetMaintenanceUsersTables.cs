/*
 * Creates asset_maintenance_assigned_users, a link table that assigns users to asset_maintenance
 * records within an organisation. Each link column gets a foreign key.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_31
{
    [Migration(2511281344200)]
    public class AddAssetMaintenanceUsersTables : Migration
    {
        public override void Up()
        {
            // Each column type here has to match the id column it references before the foreign
            // key below can be created, so the choice of INT or INT UNSIGNED follows those tables.
            // modified_on may be null, but it still defaults to the current time.
            Create.Table("asset_maintenance_assigned_users")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("asset_maintenance_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // The foreign keys are added after the table exists. organisations, users and
            // asset_maintenance must already have an id column, or Up fails.
            Create.ForeignKey("fk_amau_organisation")
                .FromTable("asset_maintenance_assigned_users").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey("fk_amau_users")
                .FromTable("asset_maintenance_assigned_users").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_amau_assetmaintenance")
                .FromTable("asset_maintenance_assigned_users").ForeignColumn("asset_maintenance_id")
                .ToTable("asset_maintenance").PrimaryColumn("id");
        }

        /// <summary>
        /// Dropping the table also drops its three foreign keys, so they need no separate removal.
        /// </summary>
        public override void Down()
        {
            Delete.Table("asset_maintenance_assigned_users");
        }
    }
}
