/*
 * Adds a required esg_purchases_state string column to esg_purchases; Down drops it along with its
 * data.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(260106140000)]
    public class AddEsgPurchasesStateTypes : Migration
    {
        /// <summary>
        /// Character limit for the state column's string type.
        /// </summary>
        private const int MaxStateStringLength = 500;

        public override void Up()
        {
            Alter.Table("esg_purchases")
                .AddColumn("esg_purchases_state").AsString(MaxStateStringLength).NotNullable();
        }

        public override void Down()
        {
            Delete.Column("esg_purchases_state").FromTable("esg_purchases");
        }
    }
}
