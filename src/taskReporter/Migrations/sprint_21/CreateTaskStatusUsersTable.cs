/*
 * Creates a table linking users to a task and one of its statuses, scoped by organisation, with
 * audit columns for who created and who last changed each row. Up builds the table, then three
 * foreign keys to tasks, task_statuses and users, then six single-column indexes. Down undoes the
 * keys, then the indexes, then drops the table. FluentMigrator applies migrations in ascending
 * order of the number in the attribute.
 */
using FluentMigrator;

namespace taskReporter.Migrations.sprint_21
{
    [Migration(250821181510)]
    public class CreateTaskStatusUsersTable : Migration
    {
        /// <summary>
        /// Builds the table first because the keys and indexes below name its columns. task_id and
        /// task_status_id are signed while the other id columns are unsigned; MySQL accepts a
        /// foreign key only when its column type matches the referenced column's, so any change to
        /// these types must keep that match. created_by and modified_by have no default, so each
        /// insert must supply them, and modified_on has no on-update clause, so it keeps its insert
        /// time unless a writer sets it.
        /// </summary>
        public override void Up()
        {
            // Create task_status_users table
            Create.Table("task_status_users")
                .WithColumn("id").AsCustom("INT(10) UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("task_id").AsInt32().NotNullable()
                .WithColumn("task_status_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("status").AsByte().WithDefaultValue(1)
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime);

            // Add foreign key constraints
            Create.ForeignKey("fk_task_id")
                .FromTable("task_status_users").ForeignColumn("task_id")
                .ToTable("tasks").PrimaryColumn("id");

            Create.ForeignKey("fk_task_status_id")
                .FromTable("task_status_users").ForeignColumn("task_status_id")
                .ToTable("task_statuses").PrimaryColumn("id");

            // MySQL keeps foreign key names in one namespace per database, so each name here must
            // differ from the key names used on other tables.
            Create.ForeignKey("fk_task_status_user_id")
                .FromTable("task_status_users").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            // Add indexes for better performance
            Create.Index("idx_task_status_users_org")
                .OnTable("task_status_users")
                .OnColumn("organisation_id");

            Create.Index("idx_task_status_users_task")
                .OnTable("task_status_users")
                .OnColumn("task_id");
            
            Create.Index("idx_task_status_users_task_status")
                .OnTable("task_status_users")
                .OnColumn("task_status_id");

            Create.Index("idx_task_status_users_user")
                .OnTable("task_status_users")
                .OnColumn("user_id");

            Create.Index("idx_task_status_users_created_on")
                .OnTable("task_status_users")
                .OnColumn("created_on");

            Create.Index("idx_task_status_users_modified_on")
                .OnTable("task_status_users")
                .OnColumn("modified_on");
        }

        /// <summary>
        /// The foreign keys go before the indexes that back them. Rolling back drops the whole
        /// table, so any rows in it are lost.
        /// </summary>
        public override void Down()
        {
            // Remove foreign key constraints
            Delete.ForeignKey("fk_task_id").OnTable("task_status_users");
            Delete.ForeignKey("fk_task_status_id").OnTable("task_status_users");
            Delete.ForeignKey("fk_task_status_user_id").OnTable("task_status_users");

            // Remove indexes
            Delete.Index("idx_task_status_users_org").OnTable("task_status_users");
            Delete.Index("idx_task_status_users_task").OnTable("task_status_users");
            Delete.Index("idx_task_status_users_task_status").OnTable("task_status_users");
            Delete.Index("idx_task_status_users_user").OnTable("task_status_users");
            Delete.Index("idx_task_status_users_created_on").OnTable("task_status_users");
            Delete.Index("idx_task_status_users_modified_on").OnTable("task_status_users");
            
            // Drop the table
            Delete.Table("task_status_users");
        }
    }
}
