/*
 * Creates a link table that pairs material types from esg_purchase_material_types with sites in
 * incident_locations, one row per pair, with audit columns and a status that defaults to 1. Up
 * builds the table, then an index on each link column, then a foreign key from each link column to
 * its parent's id. Down undoes this in reverse: foreign keys first, then indexes, then the table.
 * No unique constraint is set on the pair, so the same material type and site can be linked more
 * than once.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    /// <summary>
    /// This has the lowest number of the three migrations here, so it runs first and adds its
    /// foreign key before the material types table is altered.
    /// </summary>
    [Migration(251124122801)]
    public class AddEsgTypeSiteTable : Migration
    {
        public override void Up()
        {
            Create.Table("esg_purchase_material_type_sites")
                .WithColumn("id").AsInt32().PrimaryKey().Identity() // Primary key with auto-increment
                .WithColumn("material_type_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.Index("idx_esg_pmts_material_type_id")
                .OnTable("esg_purchase_material_type_sites")
                .OnColumn("material_type_id").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_esg_pmts_site_id")
                .OnTable("esg_purchase_material_type_sites")
                .OnColumn("site_id").Ascending()
                .WithOptions().NonClustered();

            // Both referenced tables must already exist when this runs, or creating the key fails.
            Create.ForeignKey("fk_esg_pmts_material_type")
                .FromTable("esg_purchase_material_type_sites").ForeignColumn("material_type_id")
                .ToTable("esg_purchase_material_types").PrimaryColumn("id");

            Create.ForeignKey("fk_esg_pmts_site")
                .FromTable("esg_purchase_material_type_sites").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign keys are dropped before the indexes because the database may be using
            // those indexes to back the keys and refuse to drop them first.
            Delete.ForeignKey("fk_esg_pmts_material_type").OnTable("esg_purchase_material_type_sites");
            Delete.ForeignKey("fk_esg_pmts_site").OnTable("esg_purchase_material_type_sites");
            Delete.Index("idx_esg_pmts_material_type_id").OnTable("esg_purchase_material_type_sites");
            Delete.Index("idx_esg_pmts_site_id").OnTable("esg_purchase_material_type_sites");
            Delete.Table("esg_purchase_material_type_sites");
        }
    }
}
