/*
 * Creates incident_status_users, which links an incident and a user to one of four incident
 * statuses along with a creation time, with foreign keys to incidents and users. Down removes the
 * keys and then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250721202356)]
    public class AddIncidentStatusUsersTable : Migration
    {
        /// <summary>
        /// This file is used to create the `incident_status_users` table.
        /// </summary>
        public override void Up()
        {
            // Create the new table
            Create.Table("incident_status_users")
                .WithColumn("id").AsCustom("INT(10) UNSIGNED").PrimaryKey().Identity()
                .WithColumn("incident_id").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("incident_status").AsCustom("ENUM('Open', 'Resolved', 'Closed', 'Assigned')").NotNullable()
                .WithColumn("user_id").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("created_at").AsDateTime().WithDefault(SystemMethods.CurrentDateTime);

            // Add foreign key constraints
            Create.ForeignKey("fk_incident_id")
                  .FromTable("incident_status_users").ForeignColumn("incident_id")
                  .ToTable("incidents").PrimaryColumn("id");

            // MySQL requires user_id to match the type and signedness of users.id for this key to
            // be created, and adds an index on user_id if none exists.
            Create.ForeignKey("fk_user_id")
                  .FromTable("incident_status_users").ForeignColumn("user_id")
                  .ToTable("users").PrimaryColumn("id");

        }

        public override void Down()
        {
            // Revert foreign key constraints
            Delete.ForeignKey("fk_incident_id").OnTable("incident_status_users");
            // The keys are removed before the table, mirroring Up, where they were added after it.
            Delete.ForeignKey("fk_user_id").OnTable("incident_status_users");
            // Revert table creation
            Delete.Table("incident_status_users");
        }
    }
}
