/*
 * Creates the entity_tasks table, which ties a row of tasks and a row of acm_modules to an entity
 * known both by an integer entity_id and by a uid string, together with who assigned it and a byte
 * status. Up builds the table first, because the two foreign keys and two indexes that follow need
 * it to exist. Down runs in reverse so that the table is dropped last.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18;

[Migration(250723175800)]
public class AddEntityTasksTable : Migration
{
    public override void Up()
    {
        // The surrogate id is INT UNSIGNED, while task_id and acm_module_id are signed 32-bit
        // columns; a foreign key only builds if each one matches the type of the id it references.
        Create.Table("entity_tasks")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("task_id").AsInt32().NotNullable()
            .WithColumn("acm_module_id").AsInt32().NotNullable()
            .WithColumn("entity_id").AsInt32().NotNullable()
            .WithColumn("assigned_by").AsInt32().NotNullable()
            .WithColumn("entity_uid").AsString(100).NotNullable()
            .WithColumn("status").AsByte().NotNullable();
            

        Create.ForeignKey("fk_entity_tasks_task_id")
            .FromTable("entity_tasks").ForeignColumn("task_id")
            .ToTable("tasks").PrimaryColumn("id");
            
        Create.ForeignKey("fk_entity_tasks_acm_module_id")
            .FromTable("entity_tasks").ForeignColumn("acm_module_id")
            .ToTable("acm_modules").PrimaryColumn("id");

        Create.Index("idx_entity_tasks_task_id")
              .OnTable("entity_tasks")
              .OnColumn("task_id");

        // entity_id is indexed for lookups but has no foreign key, so the database does not check
        // that it names an existing row.
        Create.Index("idx_entity_tasks_entity_id")
              .OnTable("entity_tasks")
              .OnColumn("entity_id");
    }

    /// <summary>
    /// Foreign keys are dropped before the indexes on the same columns, which MySQL refuses to
    /// drop while a key still depends on them.
    /// </summary>
    public override void Down()
    {
        Delete.ForeignKey("fk_entity_tasks_task_id").OnTable("entity_tasks");
        Delete.ForeignKey("fk_entity_tasks_acm_module_id").OnTable("entity_tasks");
        Delete.Index("idx_entity_tasks_task_id").OnTable("entity_tasks");
        Delete.Index("idx_entity_tasks_entity_id").OnTable("entity_tasks");
        Delete.Table("entity_tasks");
    }
}
