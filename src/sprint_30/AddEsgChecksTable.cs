/*
 * Creates the esg_checks table, where each row references one esg_purchases row through
 * esg_purchase_id and stores checks as LONGTEXT, audit columns and a status defaulting to 1; Down
 * removes it again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(2511251144200, TransactionBehavior.None)]
    public class AddEsgChecksTable : Migration
    {
        public override void Up()
        {
            Create.Table("esg_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("esg_purchase_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // The key is added after Create.Table so that the column exists, and MySQL accepts it
            // only if esg_purchases.id has a matching integer type and sign.
            Create.ForeignKey("fk_esg_checks_esg_purchase_id")
                .FromTable("esg_checks").ForeignColumn("esg_purchase_id")
                .ToTable("esg_purchases").PrimaryColumn("id");
        }
        public override void Down()
        {
            // The key is removed before the table, which reverses the order used in Up.
            Delete.ForeignKey("fk_esg_checks_esg_purchase_id").OnTable("esg_checks");
            Delete.Table("esg_checks");
        }
    }
}
