/*
 * Creates a table of investigation categories owned by an organisation, each with a required name,
 * an optional short code of up to 20 characters and optional long configuration text, indexed and
 * foreign-keyed on organisation_id; Down undoes all three.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so this one (250802114600)
    /// runs before the sites migration (250802115500), whose foreign key points at this table.
    /// </summary>
    [Migration(250802114600)]
    public class AddIncidentManagementInvestigationCategoryTable : Migration
    {
        public override void Up()
        {
            // Status defaults to 1, and both created_on and modified_on default to the current
            // time, so a freshly inserted row already has modified_on filled rather than null.
            Create.Table("incident_management_investigation_category")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("category_name").AsString(255).NotNullable()
                .WithColumn("short_code").AsString(20).Nullable()
                .WithColumn("configuration").AsCustom("LONGTEXT").Nullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Add indexes for better performance
            Create.Index("idx_investigation_category_organisation_id")
                .OnTable("incident_management_investigation_category")
                .OnColumn("organisation_id").Ascending()
                .WithOptions().NonClustered();

            // Add foreign key constraint for organisation relationship
            Create.ForeignKey("fk_investigation_category_organisation")
                .FromTable("incident_management_investigation_category")
                .ForeignColumn("organisation_id")
                .ToTable("organisations")
                .PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign key goes first because MySQL will not drop an index that a foreign key
            // still relies on.
            Delete.ForeignKey("fk_investigation_category_organisation").OnTable("incident_management_investigation_category");
            Delete.Index("idx_investigation_category_organisation_id").OnTable("incident_management_investigation_category");
            Delete.Table("incident_management_investigation_category");
        }
    }
}
