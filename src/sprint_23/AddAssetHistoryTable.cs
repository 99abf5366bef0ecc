/*
 * Creates the MySQL table asset_history, which holds optional text comments against an asset row
 * along with audit columns, three indexes and foreign keys to assets and users, and removes all of
 * it on rollback. Up builds the table first, then the indexes, then the constraints. Down undoes
 * them in the reverse order.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250918163100)]
    public class AddAssetHistoryTable : Migration
    {
        /// <summary>
        /// MySQL refreshes modified_on itself on every row update, while created_on gets the
        /// current time only on insert. The entity_type enum admits the single value 'Asset'.
        /// </summary>
        public override void Up()
        {
            // Create comments table using FluentMigrator syntax
            Create.Table("asset_history")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("entity_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("entity_type").AsCustom("ENUM('Asset')").NotNullable()
                .WithColumn("comments").AsCustom("TEXT").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Create indexes for better performance
            Create.Index().OnTable("asset_history").OnColumn("entity_id");
            Create.Index().OnTable("asset_history").OnColumn("created_by");
            Create.Index().OnTable("asset_history").OnColumn("modified_by");

            // Add foreign key constraints (assuming there are users and assets tables)
            Create.ForeignKey()
                .FromTable("asset_history").ForeignColumn("entity_id")
                .ToTable("assets").PrimaryColumn("id");
            
            // entity_id, created_by and modified_by are nullable, so a row may point at no asset
            // or user. MySQL accepts these keys only if the unsigned columns are compatible with
            // the referenced id columns.
            Create.ForeignKey()
                .FromTable("asset_history").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");
            
            Create.ForeignKey()
                .FromTable("asset_history").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");
        }

        /// <summary>
        /// Constraints go before indexes because MySQL refuses to drop an index a foreign key still
        /// relies on. The unnamed keys and indexes are located by repeating the same table and
        /// columns, so these calls must mirror Up exactly.
        /// </summary>
        public override void Down()
        {
            // Drop foreign key constraints first
            Delete.ForeignKey()
                .FromTable("asset_history").ForeignColumn("entity_id")
                .ToTable("assets").PrimaryColumn("id");
            
            Delete.ForeignKey()
                .FromTable("asset_history").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");
            
            Delete.ForeignKey()
                .FromTable("asset_history").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");

            // Drop indexes
            Delete.Index().OnTable("asset_history").OnColumn("entity_id");
            Delete.Index().OnTable("asset_history").OnColumn("created_by");
            Delete.Index().OnTable("asset_history").OnColumn("modified_by");

            // Drop the table
            Delete.Table("asset_history");
        }
    }
}
