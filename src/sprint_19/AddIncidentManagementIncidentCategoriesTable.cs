/*
 * Defines a FluentMigrator migration that creates a per-organisation table of incident categories,
 * with an index and a foreign key on its organisation column. Up builds the table first because
 * the index and the constraint both refer to it, and Down removes the three objects in reverse
 * order. Its version number is lower than the category-sites migration's, so FluentMigrator
 * applies it first, and that migration's foreign key to this table relies on this.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Creates the incident_management_incident_categories table
    /// </summary>
    [Migration(250801170802)]
    public class AddIncidentManagementIncidentCategoriesTable : Migration
    {
        public override void Up()
        {
            // A row inserted with only category_name, organisation_id and created_by gets
            // created_on and modified_on set to the insert time, status 1, and null short_code and
            // configuration; modified_on can still be set to null explicitly.
            Create.Table("incident_management_incident_categories")
                .WithColumn("id")
                    .AsCustom("INT UNSIGNED")
                    .PrimaryKey()
                    .Identity()
                .WithColumn("category_name")
                    .AsString(255)
                    .NotNullable()
                .WithColumn("short_code")
                    .AsString(20)
                    .Nullable()
                .WithColumn("configuration")
                    .AsCustom("LONGTEXT")
                    .Nullable()
                .WithColumn("organisation_id")
                    .AsCustom("INT UNSIGNED")
                    .NotNullable()
                .WithColumn("created_by")
                    .AsCustom("INT UNSIGNED")
                    .NotNullable()
                .WithColumn("created_on")
                    .AsDateTime()
                    .NotNullable()
                    .WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by")
                    .AsCustom("INT UNSIGNED")
                    .Nullable()
                .WithColumn("modified_on")
                    .AsDateTime()
                    .Nullable()
                    .WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status")
                    .AsByte()
                    .NotNullable()
                    .WithDefaultValue(1);

            Create.Index("idx_incident_management_incident_categories_organisation_id")
                .OnTable("incident_management_incident_categories")
                .OnColumn("organisation_id").Ascending()
                .WithOptions().NonClustered();

            // Every category must reference an existing organisations row, so that table has to
            // exist before this migration runs.
            Create.ForeignKey("fk_incident_mangement_categories_organisation")
                .FromTable("incident_management_incident_categories").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign key is dropped before the index it may depend on, and both are dropped
            // before the table.
            Delete.ForeignKey("fk_incident_mangement_categories_organisation")
                .OnTable("incident_management_incident_categories");
            Delete.Index("idx_incident_management_incident_categories_organisation_id")
                .OnTable("incident_management_incident_categories");
            Delete.Table("incident_management_incident_categories");
        }
    }
}
