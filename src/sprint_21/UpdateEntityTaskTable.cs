/*
 * Adds two nullable INT UNSIGNED columns, entity_category_id and entity_section_id, to
 * entity_tasks. Existing rows get NULL in both. No foreign key or index is created, and Down drops
 * both columns along with their data.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250901143800)]
    public class UpdateEntityTaskTable : Migration
    {
        public override void Up()
        {
            Alter.Table("entity_tasks")
                .AddColumn("entity_category_id").AsCustom("INT UNSIGNED").Nullable()
                .AddColumn("entity_section_id").AsCustom("INT UNSIGNED").Nullable();
        }

        public override void Down()
        {
            Delete.Column("entity_category_id").FromTable("entity_tasks");
            Delete.Column("entity_section_id").FromTable("entity_tasks");
        }
    }
}
