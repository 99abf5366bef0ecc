/*
 * Creates a table that assigns users to ESG purchases, with audit columns and a status byte, and
 * drops it on rollback. Its version is higher than the one creating esg_purchases, so the runner
 * applies it later, as the foreign key to that table needs.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250620160115)]
    public class AddEsgPurchaseAssigneeTable : Migration
    {
        public override void Up()
        {
            Create.Table("esg_purchase_assignees")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("esg_purchase_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("assigned_to").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1);

            // Both targets, users and esg_purchases, must already exist, or creating these
            // constraints fails.
            Create.ForeignKey().FromTable("esg_purchase_assignees").ForeignColumn("assigned_to").ToTable("users").PrimaryColumn("id");
            Create.ForeignKey().FromTable("esg_purchase_assignees").ForeignColumn("esg_purchase_id").ToTable("esg_purchases").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Rollback runs in descending version order, so this table is dropped before
            // esg_purchases, which it references.
            Delete.Table("esg_purchase_assignees");
        }
    }
}
