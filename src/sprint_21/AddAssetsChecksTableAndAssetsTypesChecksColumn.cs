/*
 * Up adds a nullable LONGTEXT configuration column to asset_types and creates asset_checks, which
 * holds LONGTEXT check data per asset, linked to assets by a foreign key and indexed on asset_id,
 * created_by, modified_by and status. Down reverses all of it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250820104900)]
    public class AddAssetsChecksTableAndAssetsTypesChecksColumn : Migration
    {
        public override void Up()
        {
            // WithDefaultValue(null) makes the default explicit, so existing asset_types rows get
            // a NULL configuration.
            Alter.Table("asset_types")
                .AddColumn("configuration").AsCustom("LONGTEXT").Nullable().WithDefaultValue(null);

            Create.Table("asset_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("asset_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()           
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime).WithColumnDescription("ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // This is created only after the table exists, since it references
            // asset_checks.asset_id and needs assets to exist already.
            Create.ForeignKey("FK_asset_checks_asset_id")
                .FromTable("asset_checks")
                .ForeignColumn("asset_id")
                .ToTable("assets")
                .PrimaryColumn("id");

            Create.Index("idx_assets")
                .OnTable("asset_checks")
                .OnColumn("asset_id");

            Create.Index("idx_created_by")
               .OnTable("asset_checks")
               .OnColumn("created_by");

            Create.Index("idx_modified_by")
               .OnTable("asset_checks")
               .OnColumn("modified_by");

            Create.Index("idx_status")
               .OnTable("asset_checks")
               .OnColumn("status");
        }

        public override void Down()
        {
            // Down undoes Up: the foreign key, then the indexes (idx_assets backs that key), then
            // the table, and last the asset_types column.
            Delete.ForeignKey("FK_asset_checks_asset_id").OnTable("asset_checks");

            Delete.Index("idx_assets").OnTable("asset_checks");
            Delete.Index("idx_created_by").OnTable("asset_checks");
            Delete.Index("idx_modified_by").OnTable("asset_checks");
            Delete.Index("idx_status").OnTable("asset_checks");

            Delete.Table("asset_checks");

            Delete.Column("configuration").FromTable("asset_types");
        }
    }
}
