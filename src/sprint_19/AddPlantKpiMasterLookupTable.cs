/*
 * Creates the plant_kpi_master_lookup table through FluentMigrator, which runs Up to apply the
 * change and Down to roll it back. Up builds the table, then adds two foreign keys and three
 * single-column indexes, all of which need the table to exist first. FluentMigrator applies
 * migrations in ascending version order, so this one runs before AddPlantKpiMasterTable's
 * 250731103912.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250731101912)]
    public class AddPlantKpiMasterLookupTable : Migration
    {
        public override void Up()
        {
            // The AsCustom types, such as INT UNSIGNED and the ENUM, are sent as raw SQL, so this
            // table needs a database that accepts that syntax. unit allows only 'Number' or
            // 'Percentage', or null. The six rating columns are all nullable and have no range
            // check. modified_on gets the current time only at insert; nothing here updates it on
            // change.
            Create.Table("plant_kpi_master_lookup")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("description").AsString(500).NotNullable()
                .WithColumn("acm_module_id").AsCustom("INT").Nullable()
                .WithColumn("category_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("unit").AsCustom("ENUM('Number','Percentage')").Nullable()
                .WithColumn("rating_0").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("rating_1").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("rating_2").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("rating_3").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("rating_4").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("rating_5").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Add foreign key constraints
            Create.ForeignKey()
                .FromTable("plant_kpi_master_lookup").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // acm_module_id is a signed INT, unlike the other id columns. A foreign key needs it
            // to match the type of acm_modules.id. It is nullable, so rows need not reference a
            // module.
            Create.ForeignKey()
                .FromTable("plant_kpi_master_lookup").ForeignColumn("acm_module_id")
                .ToTable("acm_modules").PrimaryColumn("id");

            // Add indexes for better performance
            Create.Index("idx_plant_kpi_master_lookup_category_id")
                .OnTable("plant_kpi_master_lookup")
                .OnColumn("category_id").Ascending()
                .WithOptions().NonClustered();

            // category_id has an index above but no foreign key, so the database does not check
            // its values against any table.
            Create.Index("idx_plant_kpi_master_lookup_created_on")
                .OnTable("plant_kpi_master_lookup")
                .OnColumn("created_on").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_plant_kpi_master_lookup_status")
                .OnTable("plant_kpi_master_lookup")
                .OnColumn("status").Ascending()
                .WithOptions().NonClustered();
        }

        /// <summary>
        /// Rolls back Up by dropping the three indexes and then the table. The foreign keys are not
        /// dropped one by one; they go away with the table.
        /// </summary>
        public override void Down()
        {
            Delete.Index("idx_plant_kpi_master_lookup_category_id").OnTable("plant_kpi_master_lookup");
            Delete.Index("idx_plant_kpi_master_lookup_created_on").OnTable("plant_kpi_master_lookup");
            Delete.Index("idx_plant_kpi_master_lookup_status").OnTable("plant_kpi_master_lookup");
            Delete.Table("plant_kpi_master_lookup");
        }
    }
}
