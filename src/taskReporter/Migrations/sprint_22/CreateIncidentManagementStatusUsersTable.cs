/*
 * Creates a table linking users to an incident and one of its incident statuses, scoped by
 * organisation and carrying created and modified audit columns. Up makes the table, then foreign
 * keys to incident_management_incidents, incident_management_incident_statuses and users, then six
 * single-column indexes. Down removes the keys, then the indexes, then the table. Its version
 * number, 250911181510, sorts after the task table migration's 250821181510, so FluentMigrator
 * applies it later and rolls it back earlier.
 */
using FluentMigrator;

namespace taskReporter.Migrations.sprint_22
{
    [Migration(250911181510)]
    public class CreateIncidentManagementStatusUsersTable : Migration
    {
        /// <summary>
        /// The table must exist before the keys and indexes that reference its columns.
        /// incident_management_id and incident_management_status_id are signed int while the other
        /// id columns are unsigned; MySQL accepts a foreign key only when its column type matches
        /// the referenced column's, so these must stay aligned with the id types of the two
        /// incident tables.
        /// </summary>
        public override void Up()
        {
            // Create incident_management_status_users table
            Create.Table("incident_management_status_users")
                .WithColumn("id").AsCustom("INT(10) UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("incident_management_id").AsInt32().NotNullable()
                .WithColumn("incident_management_status_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime);

            // Add foreign key constraints
            Create.ForeignKey("fk_incident_management_id")
                .FromTable("incident_management_status_users").ForeignColumn("incident_management_id")
                .ToTable("incident_management_incidents").PrimaryColumn("id");

            Create.ForeignKey("fk_incident_management_status_id")
                .FromTable("incident_management_status_users").ForeignColumn("incident_management_status_id")
                .ToTable("incident_management_incident_statuses").PrimaryColumn("id");

            // The key names carry the incident_management prefix because MySQL keeps foreign key
            // names in one namespace per database; reusing a name such as fk_task_id from the task
            // table migration would make this creation fail.
            Create.ForeignKey("fk_incident_management_status_user_id")
                .FromTable("incident_management_status_users").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            // Add indexes for better performance
            Create.Index("idx_incident_management_status_users_org")
                .OnTable("incident_management_status_users")
                .OnColumn("organisation_id");

            Create.Index("idx_incident_management_status_users_incident_management")
                .OnTable("incident_management_status_users")
                .OnColumn("incident_management_id");
            
            // This index name is 63 characters long, one under MySQL's 64-character identifier
            // limit, so lengthening the table or column part of it would push it over and the
            // create would fail.
            Create.Index("idx_incident_management_status_users_incident_management_status")
                .OnTable("incident_management_status_users")
                .OnColumn("incident_management_status_id");

            Create.Index("idx_incident_management_status_users_user")
                .OnTable("incident_management_status_users")
                .OnColumn("user_id");

            Create.Index("idx_incident_management_status_users_created_on")
                .OnTable("incident_management_status_users")
                .OnColumn("created_on");

            Create.Index("idx_incident_management_status_users_modified_on")
                .OnTable("incident_management_status_users")
                .OnColumn("modified_on");
        }

        /// <summary>
        /// Down drops the keys first, then the indexes that backed them, then the table, as MySQL
        /// refuses to drop an index that a foreign key still needs.
        /// </summary>
        public override void Down()
        {
            // Remove foreign key constraints
            Delete.ForeignKey("fk_incident_management_id").OnTable("incident_management_status_users");
            Delete.ForeignKey("fk_incident_management_status_id").OnTable("incident_management_status_users");
            Delete.ForeignKey("fk_incident_management_status_user_id").OnTable("incident_management_status_users");
            
            // Remove indexes
            Delete.Index("idx_incident_management_status_users_org").OnTable("incident_management_status_users");
            Delete.Index("idx_incident_management_status_users_incident_management").OnTable("incident_management_status_users");
            Delete.Index("idx_incident_management_status_users_incident_management_status").OnTable("incident_management_status_users");
            Delete.Index("idx_incident_management_status_users_user").OnTable("incident_management_status_users");
            Delete.Index("idx_incident_management_status_users_created_on").OnTable("incident_management_status_users");
            // Dropping the table after this also removes all its rows, and running Up again does
            // not bring them back.
            Delete.Index("idx_incident_management_status_users_modified_on").OnTable("incident_management_status_users");

            // Drop the table
            Delete.Table("incident_management_status_users");
        }
    }
}
