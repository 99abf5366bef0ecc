/*
 * Creates a table assigning asset types to users, one row per pairing, with audit columns, a
 * status defaulting to 1, and foreign keys to users and asset types. Down drops both keys and then
 * the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    /// <summary>
    /// Leaving out TransactionBehavior gives it the Default value, the same as the migrations that
    /// name it.
    /// </summary>
    [Migration(251119143000)]
    public class AddUserAssetTypesTable : Migration
    {
        public override void Up()
        {
            Create.Table("user_asset_types")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("asset_type_id").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // organisation_id is required but, unlike user_id and asset_type_id, gets no foreign
            // key here, so the database does not check it against any table.
            Create.ForeignKey("fk_uat_user")
                .FromTable("user_asset_types").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_uat_asset_type")
                .FromTable("user_asset_types").ForeignColumn("asset_type_id")
                .ToTable("asset_types").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_uat_user").OnTable("user_asset_types");
            Delete.ForeignKey("fk_uat_asset_type").OnTable("user_asset_types");
            Delete.Table("user_asset_types");
        }
    }
}
