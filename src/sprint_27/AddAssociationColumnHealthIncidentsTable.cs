/*
 * Links an incident to a health request. Up adds a nullable associated_health_id column to
 * incident_management_incidents, then a foreign key from it to health_requests.id. Down removes
 * the two in the reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_27
{
    [Migration(251104191501, TransactionBehavior.None)]
    public class AddAssociationColumnHealthIncidentsTable : Migration
    {
        public override void Up()
        {
            // Because the column is nullable, existing rows get NULL, and NULL satisfies the
            // foreign key created next.
            Alter.Table("incident_management_incidents")
                 .AddColumn("associated_health_id").AsInt32().Nullable();

            Create.ForeignKey("fk_incidents_health_association")
                  .FromTable("incident_management_incidents")
                  .ForeignColumn("associated_health_id")
                  .ToTable("health_requests")
                  .PrimaryColumn("id");
        }

        public override void Down()
        {
            // The constraint is dropped first because MySQL refuses to drop a column that a
            // foreign key still uses.
            Delete.ForeignKey("fk_incidents_health_association")
                  .OnTable("incident_management_incidents");

            Delete.Column("associated_health_id")
                  .FromTable("incident_management_incidents");
        }
    }
}
