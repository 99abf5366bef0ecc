/*
 * Creates health_type_sites, a link table pairing health_type rows with incident_locations rows,
 * with audit columns and a status defaulting to 1. Foreign keys and indexes back both link
 * columns, and Down drops them before the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so 250819122515 runs after
    /// CreateHealthTypeTable's 250819121515, and the health_type table this foreign key targets
    /// already exists.
    /// </summary>
    [Migration(250819122515)]
    public class CreateHealthTypeSitesTable : Migration
    {
        public override void Up()
        {
            Create.Table("health_type_sites")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("health_type_id").AsInt32().NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            Create.ForeignKey("fk_healthtype_sites_healthtype_id")
                .FromTable("health_type_sites")
                .ForeignColumn("health_type_id")
                .ToTable("health_type")
                .PrimaryColumn("id");

            Create.ForeignKey("fk_healthtype_sites_site_id")
                .FromTable("health_type_sites")
                .ForeignColumn("site_id")
                .ToTable("incident_locations")
                .PrimaryColumn("id");

            Create.Index("idx_healthtype_sites_healthtype_id").OnTable("health_type_sites").OnColumn("health_type_id");
            Create.Index("idx_healthtype_sites_site_id").OnTable("health_type_sites").OnColumn("site_id");
        }

        public override void Down()
        {
            // Both foreign keys are removed before the indexes and the table, so no constraint
            // still refers to the columns being dropped.
            Delete.ForeignKey("fk_healthtype_sites_healthtype_id").OnTable("health_type_sites");
            Delete.ForeignKey("fk_healthtype_sites_site_id").OnTable("health_type_sites");
            Delete.Index("idx_healthtype_sites_healthtype_id").OnTable("health_type_sites");
            Delete.Index("idx_healthtype_sites_site_id").OnTable("health_type_sites");
            Delete.Table("health_type_sites");
        }
    }
}
