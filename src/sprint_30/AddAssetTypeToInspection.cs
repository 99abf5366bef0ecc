/*
 * Adds an optional link from each inspection to an asset type, and Down removes it again. The
 * column is nullable, so existing inspection rows just get NULL and need no default.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251118141500, TransactionBehavior.Default)]
    public class AddAssetTypeToInspection : Migration
    {
        public override void Up()
        {
            Alter.Table("inspections")
                .AddColumn("asset_type_id").AsInt32().Nullable();

            Create.ForeignKey("fk_inspections_asset_type")
                .FromTable("inspections").ForeignColumn("asset_type_id")
                .ToTable("asset_types").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The key is dropped before the column so that no constraint still refers to the
            // column when it is removed.
            Delete.ForeignKey("fk_inspections_asset_type").OnTable("inspections");
            Delete.Column("asset_type_id").FromTable("inspections");
        }
    }
}
