/*
 * Creates the table holding an investigation's checks as one LONGTEXT value per row, with audit
 * columns tied to users, and Down removes it again. It has the middle migration number of the
 * three, so it runs after the investigation table and before the approvers table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250801171102L)]
    public class AddIncidentManagementInvestigationChecksTable : Migration
    {
        public override void Up()
        {
            // Create incident_management_investigation_checks table
            Create.Table("incident_management_investigation_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("investigation_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsByte().NotNullable();

            // Foreign key constraints
            Create.ForeignKey("fk_created_by_user_checks")
                .FromTable("incident_management_investigation_checks").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_modified_by_user_checks")
                .FromTable("incident_management_investigation_checks").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_modified_by_user_checks").OnTable("incident_management_investigation_checks");
            Delete.ForeignKey("fk_created_by_user_checks").OnTable("incident_management_investigation_checks");
            Delete.Table("incident_management_investigation_checks");
        }
    }
}
