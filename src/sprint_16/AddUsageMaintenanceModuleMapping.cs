using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250624101112)]
    public class AddUsageMaintenanceModuleMapping : Migration
    {
        /// <summary>
        /// The column type is changed right after the rename, so it now applies to
        /// module_category_id.
        /// </summary>
        public override void Up()
        {

            // Add acm_module_id column
            Alter.Table("usage_maintenance")
            .AddColumn("acm_module_id").AsInt32().Nullable();

            // Add the foreign key constraint to acm_modules table
            Create.ForeignKey("fk_usage_maintenance_acm_module")
            .FromTable("usage_maintenance")
            .ForeignColumn("acm_module_id")
            .ToTable("acm_modules")
            .PrimaryColumn("id");

            // Rename division_id to module_category_id
            Rename.Column("division_id")
          .OnTable("usage_maintenance")
          .To("module_category_id");

            // Perform an in-place modification of the column type
            Execute.Sql(@"
                ALTER TABLE usage_maintenance
                ALGORITHM=INPLACE,
                LOCK=NONE,
                MODIFY COLUMN module_category_id INT(11) UNSIGNED NOT NULL;
            ");

            // Create usage_maintenance_acm_modules table
            Create.Table("usage_maintenance_acm_modules")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("module_name").AsString(int.MaxValue).Nullable()
                .WithColumn("description").AsString(int.MaxValue).Nullable()
                .WithColumn("status").AsByte().Nullable()
                .WithColumn("acm_module_id").AsInt32().Nullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP");

            // Add the foreign key constraint to acm_modules table
            Create.ForeignKey("fk_usage_acm_module_id")
            .FromTable("usage_maintenance_acm_modules")
            .ForeignColumn("acm_module_id")
            .ToTable("acm_modules")
            .PrimaryColumn("id");

            // Add the foreign key constraint to organisations table
            Create.ForeignKey("fk_usage_org_id")
            .FromTable("usage_maintenance_acm_modules")
            .ForeignColumn("organisation_id")
            .ToTable("organisations")
            .PrimaryColumn("id");

            // Create Index idx_asset_org_module
            Create.Index("idx_asset_org_module")
            .OnTable("usage_maintenance")
            .OnColumn("asset_id").Ascending()
            .OnColumn("organisation_id").Ascending()
            .OnColumn("acm_module_id").Ascending();
        }

        /// <summary>
        /// The in-place type change made in Up is not reversed, so division_id comes back with the
        /// unsigned NOT NULL type set there.
        /// </summary>
        public override void Down()
        {
            // Drop the index idx_asset_org_module
            Delete.Index("idx_asset_org_module").OnTable("usage_maintenance");
            // Drop the foreign key constraint from usage_maintenance
            Delete.ForeignKey("fk_usage_maintenance_acm_module").OnTable("usage_maintenance");

            // These keys are dropped before their table is removed at the end; the index and the
            // usage_maintenance key are dropped before acm_module_id is removed.
            Delete.ForeignKey("fk_usage_acm_module_id")
              .OnTable("usage_maintenance_acm_modules");

            // The organisation key goes here too, so the table drop at the end has no constraints
            // left on it.
            Delete.ForeignKey("fk_usage_org_id")
              .OnTable("usage_maintenance_acm_modules");

            // Drop the acm_module_id column from usage_maintenance
            Delete.Column("acm_module_id").FromTable("usage_maintenance");

            // Rename module_category_id to division_id
            Rename.Column("module_category_id")
          .OnTable("usage_maintenance")
          .To("division_id");

            // Drop the usage_maintenance_acm_modules table
            Delete.Table("usage_maintenance_acm_modules");
        }
    }
}
