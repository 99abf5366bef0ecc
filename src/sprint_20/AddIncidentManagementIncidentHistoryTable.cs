/*
 * Creates a history table of comment entries, each tied to a record through an entity id plus an
 * ENUM entity type, and binds the commenting user to users by a foreign key; Down removes the key
 * and then the table, reversing Up.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250804110101, TransactionBehavior.Default)]
    public class AddIncidentManagementIncidentHistoryTable : Migration
    {
        public override void Up()
        {
            // entity_id carries no foreign key of its own, and entity_type accepts only the two
            // listed names; created_on and status take the current time and 1 when an insert
            // leaves them out.
            Create.Table("incident_management_incident_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsCustom("ENUM('IncidentManagementIncident','IncidentManagementIncidentCategory')").NotNullable()
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("commented_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Add Foreign Key Constraint For commented_by
            Create.ForeignKey("fk_incident_mgmt_history_commented_by_user")
                .FromTable("incident_management_incident_history")
                .ForeignColumn("commented_by")
                .ToTable("users")
                .PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_incident_mgmt_history_commented_by_user").OnTable("incident_management_incident_history");
            Delete.Table("incident_management_incident_history");
        }
    }
}
