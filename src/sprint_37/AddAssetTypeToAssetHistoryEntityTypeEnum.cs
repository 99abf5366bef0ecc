/*
 * Widens asset_history.entity_type so rows can be tagged 'AssetType' as well as 'Asset', and
 * narrows it back on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260127175000)]
    public class AddAssetTypeToAssetHistoryEntityTypeEnum : Migration
    {
        private const string TableName = "asset_history";
        private const string ColumnName = "entity_type";

        public override void Up()
        {
            // MODIFY COLUMN restates the whole column definition, so NOT NULL must be repeated
            // here to keep it.
            Execute.Sql(@"
            ALTER TABLE asset_history 
            Modify COLUMN entity_type
            ENUM('Asset', 'AssetType') NOT NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE asset_history
            Modify COLUMN entity_type
            ENUM('Asset') NOT NULL;
        ");
        }
    }
}
