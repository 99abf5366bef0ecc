/*
 * Adds nullable created_by and modified_by integer columns to assets and fills created_by with 1
 * on existing rows; rolling back drops both columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260407131001, TransactionBehavior.Default)]
    public class AddCreatedByAndModifiedByToAssetsTable : Migration
    {
        private const string AssetsTable = "assets";
        private const string CreatedBy = "created_by";
        private const string ModifiedBy = "modified_by";

        public override void Up()
        {
            Alter.Table(AssetsTable).AddColumn(CreatedBy).AsInt32().Nullable();
            Alter.Table(AssetsTable).AddColumn(ModifiedBy).AsInt32().Nullable();

            // Update existing records where created_by is null
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // modified_by is not backfilled and stays null on existing rows.
            Execute.Sql("UPDATE assets SET created_by = 1 WHERE created_by IS NULL;");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            // Columns are dropped in reverse order of addition.
            Delete.Column(ModifiedBy).FromTable(AssetsTable);
            Delete.Column(CreatedBy).FromTable(AssetsTable);
        }
    }
}
