/*
 * Creates the plant_kpi_master table through FluentMigrator, with Up building it and Down removing
 * it. Up creates the table, adds a foreign key from organisation_id to organisations.id, then adds
 * five single-column indexes. Its version, 250731103912, is higher than
 * AddPlantKpiMasterLookupTable's, so it runs after that migration.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250731103912)]
    public class AddPlantKpiMasterTable : Migration
    {
        public override void Up()
        {
            // master_uid is required but not unique, since its index below is a plain index.
            // start_date and end_date are both nullable, and no check makes end_date fall after
            // start_date. status defaults to 1 when an insert leaves it out.
            Create.Table("plant_kpi_master")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("master_uid").AsString(50).NotNullable()
                .WithColumn("start_date").AsDateTime().Nullable()
                .WithColumn("end_date").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Add foreign key constraints
            Create.ForeignKey()
                .FromTable("plant_kpi_master")
                .ForeignColumn("organisation_id").ToTable("organisations").PrimaryColumn("id");

            // Create indexes for better performance
            Create.Index("IX_plant_kpi_master_master_uid")
                .OnTable("plant_kpi_master")
                .OnColumn("master_uid").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_plant_kpi_master_status")
                .OnTable("plant_kpi_master")
                .OnColumn("status").Ascending()
                .WithOptions().NonClustered();

            // start_date and end_date each get their own index rather than one composite index. A
            // query that filters on both ranges can use only one of them to narrow its rows.
            Create.Index("idx_plant_kpi_master_start_date")
                .OnTable("plant_kpi_master")
                .OnColumn("start_date").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_plant_kpi_master_end_date")
                .OnTable("plant_kpi_master")
                .OnColumn("end_date").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_plant_kpi_master_created_on")
                .OnTable("plant_kpi_master")
                .OnColumn("created_on").Ascending()
                .WithOptions().NonClustered();
        }

        /// <summary>
        /// Drops all five indexes that Up created, then the table. The organisation foreign key is
        /// removed along with the table.
        /// </summary>
        public override void Down()
        {
            Delete.Index("IX_plant_kpi_master_master_uid").OnTable("plant_kpi_master");
            Delete.Index("idx_plant_kpi_master_status").OnTable("plant_kpi_master");
            Delete.Index("idx_plant_kpi_master_start_date").OnTable("plant_kpi_master");
            Delete.Index("idx_plant_kpi_master_end_date").OnTable("plant_kpi_master");
            Delete.Index("idx_plant_kpi_master_created_on").OnTable("plant_kpi_master");
            Delete.Table("plant_kpi_master");
        }
    }
}
