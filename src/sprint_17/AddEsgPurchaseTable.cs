/*
 * Creates the esg_purchases table and drops it on rollback. Each row records, for one organisation
 * and location, a purchased material, its source, the period and quantity bought, and an optional
 * greenhouse-gas total. Rows reference organisations, incident_locations and
 * esg_purchase_material_types through foreign keys, so those tables must exist first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250620152505)]
    public class AddEsgPurchaseTable : Migration
    {
        public override void Up()
        {
            Create.Table("esg_purchases")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("uid").AsString(255).NotNullable()
                .WithColumn("location_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("material_type").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("obtained_from").AsString(500).NotNullable()
                .WithColumn("purchase_date").AsDateTime().Nullable()
                .WithColumn("purchase_month").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("purchase_year").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("unit_purchased").AsDecimal(10,2).NotNullable()
                .WithColumn("total_ghg_emission").AsDecimal(10,2).Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1);

            Create.ForeignKey().FromTable("esg_purchases").ForeignColumn("organisation_id").ToTable("organisations").PrimaryColumn("id");
            Create.ForeignKey().FromTable("esg_purchases").ForeignColumn("location_id").ToTable("incident_locations").PrimaryColumn("id");
            Create.ForeignKey().FromTable("esg_purchases").ForeignColumn("material_type").ToTable("esg_purchase_material_types").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.Table("esg_purchases");
        }
    }
}
