/*
 * Creates the plant_kpi_master_config table, which links an organisation, a plant KPI master row
 * and a master lookup row to six optional numeric rating columns, with audit columns and a status
 * byte that defaults to 1. Up creates the table first, then three foreign keys and two
 * non-clustered indexes, so organisations, plant_kpi_master and plant_kpi_master_lookup must
 * already exist. Down drops both indexes, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19;

/// <summary>
/// FluentMigrator applies migrations in ascending order of this number and records each applied
/// one, so it must stay unique; this one runs before the sites table migration.
/// </summary>
[Migration(250731105912)]
public class AddPlantKpiMasterConfigTable : Migration
{
    public override void Up()
    {
        // Create plant_kpi_master_config table
        Create.Table("plant_kpi_master_config")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("plant_kpi_master_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("plant_kpi_master_lookup_id").AsCustom("INT UNSIGNED").NotNullable()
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
            .FromTable("plant_kpi_master_config").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id");

        // This key and the lookup key are named explicitly, while the organisation key above gets
        // a generated name.
        Create.ForeignKey("FK_plant_kpi_config_master_id")
            .FromTable("plant_kpi_master_config").ForeignColumn("plant_kpi_master_id")
            .ToTable("plant_kpi_master").PrimaryColumn("id");

        Create.ForeignKey("FK_plant_kpi_config_lookup")
            .FromTable("plant_kpi_master_config").ForeignColumn("plant_kpi_master_lookup_id")
            .ToTable("plant_kpi_master_lookup").PrimaryColumn("id");

        // Both indexes are ascending and single-column, serving filters or sorts on status and
        // created_on.
        Create.Index("idx_plant_kpi_master_config_status")
            .OnTable("plant_kpi_master_config")
            .OnColumn("status").Ascending()
            .WithOptions().NonClustered();

        Create.Index("idx_plant_kpi_master_config_created_on")
            .OnTable("plant_kpi_master_config")
            .OnColumn("created_on").Ascending()
            .WithOptions().NonClustered();
    }

    public override void Down()
    {
        // The indexes are removed first, and dropping the table removes its own foreign keys.
        Delete.Index("idx_plant_kpi_master_config_status").OnTable("plant_kpi_master_config");
        Delete.Index("idx_plant_kpi_master_config_created_on").OnTable("plant_kpi_master_config");
        Delete.Table("plant_kpi_master_config");
    }
}
