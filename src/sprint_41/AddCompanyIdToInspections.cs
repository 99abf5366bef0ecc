/*
 * Adds a nullable company_id column to inspections, with an index and a foreign key to
 * ptw_companies.id; Down removes the three in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260427130000, TransactionBehavior.None)]
    public class AddCompanyIdToInspections : Migration
    {
        private const string TableName = "inspections";
        private const string CompanyIdColumn = "company_id";
        private const string ForeignKeyName = "fk_inspections_company_id";

        public override void Up()
        {
            // Nullable so existing inspections take the new column without a value; AsCustom
            // passes the type text to MySQL unchanged.
            Alter.Table(TableName)
                .AddColumn(CompanyIdColumn)
                .AsCustom("INT UNSIGNED")
                .Nullable();

            Create.Index("idx_inspections_company_id")
                .OnTable(TableName)
                .OnColumn(CompanyIdColumn).Ascending();

            Create.ForeignKey(ForeignKeyName)
                .FromTable(TableName)
                .ForeignColumn(CompanyIdColumn)
                .ToTable("ptw_companies")
                .PrimaryColumn("id");
        }

        /// <summary>
        /// The foreign key goes first because MySQL will not drop an index or column that a
        /// constraint still uses.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey(ForeignKeyName).OnTable(TableName);
            Delete.Index("idx_inspections_company_id").OnTable(TableName);
            Delete.Column(CompanyIdColumn).FromTable(TableName);
        }
    }
}
