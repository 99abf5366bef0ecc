/*
 * Creates user_kpi_master_sites, which links user_kpi_master rows to sites in incident_locations
 * within an organisation, with three foreign keys and an index on status; Down drops the index and
 * then the table.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// This version is lower than AddKpiMasterRolesTable's, so FluentMigrator applies this
    /// migration first of the two.
    /// </summary>
    [Migration(250729110912)]
    public class AddKpiMasterSitesTable : Migration
    {
        public override void Up()
        {
            // created_on defaults to the current date and time and status to 1; no unique key
            // covers the id columns, so linking the same site twice to one master row adds a
            // second row.
            Create.Table("user_kpi_master_sites")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("user_kpi_master_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Foreign keys
            Create.ForeignKey()
                .FromTable("user_kpi_master_sites").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("user_kpi_master_sites").ForeignColumn("user_kpi_master_id")
                .ToTable("user_kpi_master").PrimaryColumn("id");

            // A site_id must already exist in incident_locations.id before a row can reference it.
            Create.ForeignKey()
                .FromTable("user_kpi_master_sites").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            // Other indexes
            Create.Index("idx_user_kpi_master_sites_status")
                .OnTable("user_kpi_master_sites").OnColumn("status").Ascending()
                .WithOptions().NonClustered();
        }

        /// <summary>
        /// Only the index is dropped by name; the three unnamed foreign keys are removed along with
        /// the table.
        /// </summary>
        public override void Down()
        {
            Delete.Index("idx_user_kpi_master_sites_status").OnTable("user_kpi_master_sites");
            Delete.Table("user_kpi_master_sites");
        }
    }
}
