/*
 * Defines a FluentMigrator migration that creates a link table assigning incident categories to
 * sites, each row holding one category id and one site id. Up creates the table, indexes each link
 * column, then adds a foreign key from each column, one to the categories table and one to
 * incident_locations. Down undoes these steps in exact reverse order. No unique constraint is
 * placed on the pair, so the same category and site can be linked more than once.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Creates the incident_management_incident_category_sites table
    /// </summary>
    [Migration(250801171001)]
    public class AddIncidentManagementIncidentCategorySitesTable : Migration
    {
        public override void Up()
        {
            // As in the categories table, status starts at 1 and both timestamps take the insert
            // time unless a value is given.
            Create.Table("incident_management_incident_category_sites")
                .WithColumn("id")
                    .AsInt32()
                    .PrimaryKey()
                    .Identity()
                .WithColumn("category_id")
                    .AsCustom("INT UNSIGNED")
                    .NotNullable()
                .WithColumn("site_id")
                    .AsCustom("INT UNSIGNED")
                    .NotNullable()
                .WithColumn("created_on")
                    .AsDateTime()
                    .NotNullable()
                    .WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on")
                    .AsDateTime()
                    .Nullable()
                    .WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by")
                    .AsInt32()
                    .NotNullable()
                .WithColumn("modified_by")
                    .AsInt32()
                    .Nullable()
                .WithColumn("status")
                    .AsByte()
                    .NotNullable()
                    .WithDefaultValue(1);

            // Separate single-column indexes let lookups run from either side, finding the
            // categories for a site or the sites for a category, and give each foreign key below
            // an index on its referencing column.
            Create.Index("idx_incident_management_incident_category_sites_category_id")
                .OnTable("incident_management_incident_category_sites")
                .OnColumn("category_id").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_incident_management_incident_category_sites_site_id")
                .OnTable("incident_management_incident_category_sites")
                .OnColumn("site_id").Ascending()
                .WithOptions().NonClustered();

            // Requires incident_management_incident_categories to exist already, which holds
            // because its migration has the lower version number.
            Create.ForeignKey("fk_incident_management_category_sites_category")
                .FromTable("incident_management_incident_category_sites").ForeignColumn("category_id")
                .ToTable("incident_management_incident_categories").PrimaryColumn("id");

            Create.ForeignKey("fk_incident_management_category_sites_site")
                .FromTable("incident_management_incident_category_sites").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Constraints are dropped before the indexes and the table they rely on, the reverse
            // of Up.
            Delete.ForeignKey("fk_incident_management_category_sites_site")
                .OnTable("incident_management_incident_category_sites");
            Delete.ForeignKey("fk_incident_management_category_sites_category")
                .OnTable("incident_management_incident_category_sites");
            Delete.Index("idx_incident_management_incident_category_sites_site_id")
                .OnTable("incident_management_incident_category_sites");
            Delete.Index("idx_incident_management_incident_category_sites_category_id")
                .OnTable("incident_management_incident_category_sites");
            Delete.Table("incident_management_incident_category_sites");
        }
    }
}
