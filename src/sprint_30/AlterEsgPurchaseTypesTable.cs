/*
 * Adds three nullable columns to esg_purchase_material_types: organisation_id, a LONGTEXT
 * configuration and a short_code of up to 20 characters. Down drops them in reverse order.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251124150700)]
    public class AlterEsgPurchaseTypesTable : Migration
    {
        public override void Up()
        {
            Alter.Table("esg_purchase_material_types")
                .AddColumn("organisation_id").AsCustom("INT UNSIGNED").Nullable()
                .AddColumn("configuration").AsCustom("LONGTEXT").Nullable()
                .AddColumn("short_code").AsString(20).Nullable();
        }

        public override void Down()
        {
            Delete.Column("short_code").FromTable("esg_purchase_material_types");
            Delete.Column("configuration").FromTable("esg_purchase_material_types");
            Delete.Column("organisation_id").FromTable("esg_purchase_material_types");
        }
    }
}
