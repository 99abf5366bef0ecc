/*
 * Creates the energy_history table, which holds required text comments for an entity identified by
 * entity_id and entity_type, plus an optional status_id and audit columns. It also adds a
 * non-clustered ascending index on entity_id.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number, so this one runs after
    /// the other two here, whose numbers are smaller.
    /// </summary>
    [Migration(251124151001)]
    public class AddEnergyHIstoryTable : Migration
    {
        public override void Up()
        {
            Create.Table("energy_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity() // Primary key with auto-increment
                .WithColumn("entity_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("entity_type").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("status_id").AsInt32().Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Lets queries that filter on one entity's history rows use the index instead of
            // scanning the whole table.
            Create.Index("idx_energy_history_entity_id")
                .OnTable("energy_history")
                .OnColumn("entity_id").Ascending()
                .WithOptions().NonClustered();
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_energy_history_entity_esg_purchases").OnTable("energy_history");
            Delete.Table("energy_history");
        }
    }
}
