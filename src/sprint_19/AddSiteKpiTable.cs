/*
 * Defines a FluentMigrator migration that creates site_kpis, where each row ties a site and an
 * organisation to a KPI config entry and a lookup entry and records an achieved rating or number
 * over an optional date range. Up creates the table and then four foreign keys, so organisations,
 * incident_locations and both plant KPI master tables must already exist. Down drops only the
 * table, which also removes the foreign keys defined on it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Migration to create the site_kpis table for storing site-specific KPI values and assignments
    /// </summary>
    [Migration(250731182912)]
    public class AddSiteKpiTable : Migration
    {
        public override void Up()
        {
            // Both created_by and modified_by must be supplied on insert, while both timestamps
            // default to the insert time and status defaults to 1.
            Create.Table("site_kpis")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("plant_kpi_master_config_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("plant_kpi_master_lookup_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("achieved_rating").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("achieved_number").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("start_date").AsDateTime().Nullable()
                .WithColumn("end_date").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Add foreign key constraints
            Create.ForeignKey("FK_site_kpi_plant_config")
                .FromTable("site_kpis").ForeignColumn("plant_kpi_master_config_id")
                .ToTable("plant_kpi_master_config").PrimaryColumn("id");

            Create.ForeignKey("FK_site_kpi_plant_lookup")
                .FromTable("site_kpis").ForeignColumn("plant_kpi_master_lookup_id")
                .ToTable("plant_kpi_master_lookup").PrimaryColumn("id");

            // These two constraints are given no name, so FluentMigrator derives one from its
            // naming convention.
            Create.ForeignKey()
                .FromTable("site_kpis").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("site_kpis").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.Table("site_kpis");
        }
    }
}
