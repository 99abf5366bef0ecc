/*
 * Creates a link table that assigns investigation categories to sites, one row per category-site
 * pair, with an index and a foreign key on each side. category_id points at the category table
 * made by the previous migration and site_id at incident_locations, so rows can only reference
 * existing categories and sites. Down drops both keys, then both indexes, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250802115500)]
    public class AddIncidentMangagementInvestigationCategorySitesTable : Migration
    {
        public override void Up()
        {
            // category_id is a signed Int32 like the category table's identity id, while site_id
            // is INT UNSIGNED; no constraint stops the same category and site from being paired
            // twice.
            Create.Table("incident_management_investigation_category_sites")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Add indexes for better performance
            Create.Index("idx_investigation_category_sites_category_id")
                .OnTable("incident_management_investigation_category_sites")
                .OnColumn("category_id").Ascending()
                .WithOptions().NonClustered();

            // A separate site_id index serves lookups from a site to its categories, which the
            // category_id index cannot.
            Create.Index("idx_investigation_category_sites_site_id")
                .OnTable("incident_management_investigation_category_sites")
                .OnColumn("site_id").Ascending()
                .WithOptions().NonClustered();

            // Add foreign key constraints
            Create.ForeignKey("fk_investigation_category_sites_category")
                .FromTable("incident_management_investigation_category_sites")
                .ForeignColumn("category_id")
                .ToTable("incident_management_investigation_category")
                .PrimaryColumn("id");

            Create.ForeignKey("fk_investigation_category_sites_site")
                .FromTable("incident_management_investigation_category_sites")
                .ForeignColumn("site_id")
                .ToTable("incident_locations")
                .PrimaryColumn("id");
        }

        public override void Down()
        {
            // Keys are dropped before the indexes because MySQL refuses to drop an index that a
            // foreign key still uses.
            Delete.ForeignKey("fk_investigation_category_sites_site").OnTable("incident_management_investigation_category_sites");
            Delete.ForeignKey("fk_investigation_category_sites_category").OnTable("incident_management_investigation_category_sites");
            Delete.Index("idx_investigation_category_sites_site_id").OnTable("incident_management_investigation_category_sites");
            Delete.Index("idx_investigation_category_sites_category_id").OnTable("incident_management_investigation_category_sites");
            Delete.Table("incident_management_investigation_category_sites");
        }
    }
}
