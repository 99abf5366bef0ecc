/*
 * Creates the library_history table, which holds comments on either a library category or a
 * library document: entity_type names which of the two it is and entity_id holds that row's id. An
 * index on the (entity_id, entity_type) pair serves lookups of one entity's history, and three
 * foreign keys tie the creator, modifier and commenter columns to users. Down undoes Up in reverse
 * order: foreign keys first, then the index, then the table.
 */
using System;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250624201905)]
    public class AddLibraryHistoryTable : Migration
    {
        public override void Up()
        {
            // entity_id gets no foreign key because, depending on entity_type, it may point at
            // either kind of row; the ENUM limits entity_type to the two listed names. A new row
            // takes the current time as created_on and true as status unless the insert sets them.
            Create.Table("library_history")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity() // INT(10) UNSIGNED
                .WithColumn("entity_id").AsCustom("INT UNSIGNED").NotNullable() // INT(10) UNSIGNED
                .WithColumn("entity_type").AsCustom("ENUM('LibraryCategory','LibraryDocument')").NotNullable()
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable() // INT(10) UNSIGNED
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable() // INT(10) UNSIGNED
                .WithColumn("status").AsBoolean().NotNullable().WithDefaultValue(true)
                .WithColumn("commented_by").AsCustom("INT UNSIGNED").NotNullable(); // INT(10) UNSIGNED

            // Indexes
            Create.Index("idx_entity")
                .OnTable("library_history")
                .OnColumn("entity_id").Ascending()
                .OnColumn("entity_type").Ascending();

            // Foreign Keys
            Create.ForeignKey("fk_library_history_created_by")
                .FromTable("library_history").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");

            // modified_by is nullable, so this key allows rows that have never been modified.
            Create.ForeignKey("fk_library_history_modified_by")
                .FromTable("library_history").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_library_history_commented_by")
                .FromTable("library_history").ForeignColumn("commented_by")
                .ToTable("users").PrimaryColumn("id");
        }


        public override void Down()
        {
            // The constraints are removed before the table is dropped, in reverse of Up.
            Delete.ForeignKey("fk_library_history_created_by").OnTable("library_history");
            Delete.ForeignKey("fk_library_history_modified_by").OnTable("library_history");
            Delete.ForeignKey("fk_library_history_commented_by").OnTable("library_history");

            Delete.Index("idx_entity").OnTable("library_history");
            Delete.Table("library_history");
        }
    }
}
