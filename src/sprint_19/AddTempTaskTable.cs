/*
 * Adds a tasks_temporary table whose rows hang off an existing task and its organisation, gives
 * tasks an is_parent flag, and makes tasks.priority nullable. Both new foreign keys cascade, so
 * deleting a parent task or an organisation also deletes its temporary rows.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250802171001)]
    public class AddTempTaskTable : Migration
    {
        public override void Up()
        {
            // assignees holds users as one comma-separated string of at most 500 characters, so
            // nothing in the schema checks the individual entries.
            Create.Table("tasks_temporary")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("parent_task_id").AsCustom("INT").NotNullable()
                .WithColumn("task_description").AsCustom("MEDIUMTEXT").Nullable()
                .WithColumn("priority").AsByte().Nullable()
                .WithColumn("due_date").AsDateTime().Nullable()
                .WithColumn("assignees").AsString(500).Nullable() // comma separated users
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // NotNullable with a default of 0 lets the column be added to a table that already has
            // rows; each existing task gets 0.
            Alter.Table("tasks")
                .AddColumn("is_parent").AsByte().NotNullable().WithDefaultValue(0);

            Alter.Column("priority").OnTable("tasks").AsByte().Nullable();

            // Add foreign key constraint for parent task relationship
            Create.ForeignKey("fk_tasks_temporary_parent_task")
                .FromTable("tasks_temporary")
                .ForeignColumn("parent_task_id")
                .ToTable("tasks")
                .PrimaryColumn("id")
                .OnDelete(System.Data.Rule.Cascade);

            // Add foreign key constraint for organisation relationship
            Create.ForeignKey("fk_tasks_temporary_organisation")
                .FromTable("tasks_temporary")
                .ForeignColumn("organisation_id")
                .ToTable("organisations")
                .PrimaryColumn("id")
                .OnDelete(System.Data.Rule.Cascade);
        }

        public override void Down()
        {
            // Dropping the table also removes its two foreign keys, so they need no separate
            // delete.
            Delete.Table("tasks_temporary");
            Delete.Column("is_parent").FromTable("tasks");
        }
    }
}
