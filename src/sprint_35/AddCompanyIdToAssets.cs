/*
 * Adds an optional company link to assets: a nullable unsigned integer company_id column, an index
 * on it and a foreign key to ptw_companies.id. Up checks each piece for existence first, so it can
 * run on a schema where some are already present. Down removes them in reverse order.
 */
using FluentMigrator;
using System.Data;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260113161216)]
    public sealed class AddCompanyIdToAssets : Migration
    {
        private const string AssetsTable = "assets";
        private const string CompaniesTable = "ptw_companies";

        private const string ColCompanyId = "company_id";
        private const string ColId = "id";

        /// <summary>
        /// MySQL column type passed verbatim through AsCustom. MySQL requires a foreign key column
        /// to have a type compatible with the column it references.
        /// </summary>
        private const string IntUnsigned = "INT(10) UNSIGNED";

        private const string IndexCompanyId = "idx_assets_company_id";
        private const string ForeignKeyCompanyId = "fk_assets_company_id_ptw_companies_id";

        public override void Up()
        {
            // Add nullable company_id if missing
            if (!Schema.Table(AssetsTable).Column(ColCompanyId).Exists())
            {
                Alter.Table(AssetsTable)
                    .AddColumn(ColCompanyId)
                    .AsCustom(IntUnsigned)
                    .Nullable();
            }

            // Add index if missing
            if (!Schema.Table(AssetsTable).Index(IndexCompanyId).Exists())
            {
                Create.Index(IndexCompanyId)
                    .OnTable(AssetsTable)
                    .OnColumn(ColCompanyId).Ascending();
            }

            // Add FK if missing
            if (!Schema.Table(AssetsTable).Constraint(ForeignKeyCompanyId).Exists())
            {
                // SET NULL on delete only works because the column is nullable: deleting a company
                // clears company_id on its assets instead of blocking the delete.
                Create.ForeignKey(ForeignKeyCompanyId)
                    .FromTable(AssetsTable).ForeignColumn(ColCompanyId)
                    .ToTable(CompaniesTable).PrimaryColumn(ColId)
                    .OnDelete(Rule.SetNull)
                    .OnUpdate(Rule.None);
            }
        }

        public override void Down()
        {
            // The foreign key is dropped first because it depends on both the index and the
            // column.
            Delete.ForeignKey(ForeignKeyCompanyId).OnTable(AssetsTable);
            Delete.Index(IndexCompanyId).OnTable(AssetsTable);
            Delete.Column(ColCompanyId).FromTable(AssetsTable);
        }
    }
}
