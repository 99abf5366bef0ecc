/*
 * Creates the esg_purchase_material_types table of named material types with audit columns and a
 * status byte defaulting to 1; Down drops the table and its rows.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250620145505)]
    public class AddEsgMaterialTypeTable : Migration
    {
        public override void Up()
        {
            // modified_on is declared in raw MySQL so the database refreshes it on every row
            // update, while created_on is set only on insert.
            Create.Table("esg_purchase_material_types")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("name").AsString(100).NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1);

        }

        public override void Down()
        {
            Delete.Table("esg_purchase_material_types");
        }
    }
}
