/*
 * Gives each incident an optional supervisor. Up adds a nullable supervisor_id column and a
 * foreign key from it to users.id. Down drops the key before the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_27
{
    [Migration(251029101501, TransactionBehavior.None)]
    public class UpdateIncidentManagementIncidentsTable : Migration
    {
        public override void Up()
        {
            // MySQL requires a foreign key column to match the referenced column's type,
            // signedness included. Changing INT UNSIGNED here can make the foreign key creation
            // fail.
            Alter.Table("incident_management_incidents")
                 .AddColumn("supervisor_id").AsCustom("INT UNSIGNED").Nullable();

            Create.ForeignKey("fk_incidents_supervisor_users")
                  .FromTable("incident_management_incidents")
                  .ForeignColumn("supervisor_id")
                  .ToTable("users")
                  .PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_incidents_supervisor_users")
                  .OnTable("incident_management_incidents");

            Delete.Column("supervisor_id")
                  .FromTable("incident_management_incidents");
        }
    }
}
