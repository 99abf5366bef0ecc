/*
 * Creates the main investigation table, keyed by an identity id and carrying a string uid, the
 * incident, organisation and category ids and audit columns, with foreign keys to organisations
 * and users; Down undoes it. Its migration number is the lowest of the three, so FluentMigrator
 * creates it before the checks and approvers tables that hold investigation_id.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250801171101L)]
    public class AddIncidentManagementInvestigationTable : Migration
    {
        public override void Up()
        {
            // Create incident_management_investigation table
            Create.Table("incident_management_investigation")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("investigation_uid").AsString(100).NotNullable()
                .WithColumn("incident_id").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("investigation_category_id").AsInt32().NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsByte().NotNullable();

            // Foreign key constraints
            Create.ForeignKey("fk_investigation_organisation")
                .FromTable("incident_management_investigation").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey("fk_created_by_user_investigation")
                .FromTable("incident_management_investigation").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_modified_by_user_investigation")
                .FromTable("incident_management_investigation").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_modified_by_user_investigation").OnTable("incident_management_investigation");
            Delete.ForeignKey("fk_created_by_user_investigation").OnTable("incident_management_investigation");
            Delete.ForeignKey("fk_investigation_organisation").OnTable("incident_management_investigation");
            Delete.Table("incident_management_investigation");
        }
    }
}
