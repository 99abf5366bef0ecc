/*
 * Adds a nullable signed-integer supervisor_id column to health_requests, and Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250904101112)]
    public class AddSupervisorIdToHealthRequests : Migration
    {
        public override void Up()
        {
            // UpdateHealthRequestTable later retypes it to INT UNSIGNED and adds a foreign key to
            // users.
            Alter.Table("health_requests")
                .AddColumn("supervisor_id")
                .AsInt32()
                .Nullable();
        }

        public override void Down()
        {
            Delete.Column("supervisor_id")
                .FromTable("health_requests");
        }
    }
}
