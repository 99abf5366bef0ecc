/*
 * Creates the plant_kpi_master_sites table, which assigns a plant KPI master row to sites within
 * an organisation, with creation audit columns and a status byte defaulting to 1. Up adds the
 * table, then foreign keys to organisations, plant_kpi_master and incident_locations, then a
 * status index. Down drops the index and then the table.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_19;

/// <summary>
/// This number is higher than the config table migration's, so this migration runs after it.
/// </summary>
[Migration(250731110912)]
public class AddPlantKpiMasterSitesTable : Migration
{
    public override void Up()
    {
        // Create plant_kpi_master_sites table
        Create.Table("plant_kpi_master_sites")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("plant_kpi_master_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

        // Add foreign key constraints
        Create.ForeignKey()
            .FromTable("plant_kpi_master_sites").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id");

        Create.ForeignKey("FK_kpi_plant_sites_master_id")
            .FromTable("plant_kpi_master_sites").ForeignColumn("plant_kpi_master_id")
            .ToTable("plant_kpi_master").PrimaryColumn("id");

        // Site ids come from incident_locations, so a site must exist there before it can be
        // linked.
        Create.ForeignKey()
            .FromTable("plant_kpi_master_sites").ForeignColumn("site_id")
            .ToTable("incident_locations").PrimaryColumn("id");
        Create.Index("idx_plant_kpi_master_sites_status")
            .OnTable("plant_kpi_master_sites")
            .OnColumn("status").Ascending()
            .WithOptions().NonClustered();
    }

    public override void Down()
    {
        // The index goes before the table that holds it.
        Delete.Index("idx_plant_kpi_master_sites_status").OnTable("plant_kpi_master_sites");
        Delete.Table("plant_kpi_master_sites");
    }
}
