/*
 * Creates user_details_history for required long-text comments per entity id, with audit columns
 * and three explicitly named indexes, and drops it on rollback.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250918164500)]
    public class AddUserCommentsTable : Migration
    {
        /// <summary>
        /// created_on has no default, so every insert must supply it. entity_id is a signed INT
        /// while the user columns are unsigned. No column carries a foreign key, so none of these
        /// ids is checked against another table.
        /// </summary>
        public override void Up()
        {
            // Create comments table using FluentMigrator syntax
            Create.Table("user_details_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("comments").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT(1)").NotNullable().WithDefaultValue(1); // Active status

            // Create indexes for better performance
            Create.Index("idx_user_details_history_entity_id")
                .OnTable("user_details_history")
                .OnColumn("entity_id");

            // Explicit index names keep them predictable for later migrations, rather than relying
            // on generated ones.
            Create.Index("idx_user_details_history_created_by")
                .OnTable("user_details_history")
                .OnColumn("created_by");

            Create.Index("idx_user_details_history_modified_by")
                .OnTable("user_details_history")
                .OnColumn("modified_by");
        }

        /// <summary>
        /// Dropping the table also removes its three indexes, so no separate index deletions are
        /// needed.
        /// </summary>
        public override void Down()
        {
            Delete.Table("user_details_history");
        }
    }
}
