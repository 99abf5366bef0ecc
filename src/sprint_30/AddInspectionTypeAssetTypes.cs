/*
 * Creates a join table that pairs inspection types with asset types, one row per pairing, with
 * audit columns, a status and foreign keys to both parent tables. Down drops the keys and then the
 * table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251118184500, TransactionBehavior.Default)]
    public class AddInspectionTypeAssetTypes : Migration
    {
        /// <summary>
        /// created_by must be supplied on every insert. created_on and modified_on are nullable
        /// with no default, so writers set the timestamps themselves, and status falls back to 1
        /// when omitted.
        /// </summary>
        public override void Up()
        {
            // New join table:
            // inspection_type <-> asset_type
            Create.Table("inspection_type_asset_types")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("inspection_type_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("asset_type_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // The keys carry explicit names so that Down can drop each one by name with OnTable
            // alone, without restating its columns.
            Create.ForeignKey("fk_itat_inspection_type")
                .FromTable("inspection_type_asset_types").ForeignColumn("inspection_type_id")
                .ToTable("inspection_types").PrimaryColumn("id");

            Create.ForeignKey("fk_itat_asset_type")
                .FromTable("inspection_type_asset_types").ForeignColumn("asset_type_id")
                .ToTable("asset_types").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_itat_inspection_type").OnTable("inspection_type_asset_types");
            Delete.ForeignKey("fk_itat_asset_type").OnTable("inspection_type_asset_types");
            Delete.Table("inspection_type_asset_types");
        }
    }
}
