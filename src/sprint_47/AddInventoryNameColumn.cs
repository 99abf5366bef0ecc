/*
 * Adds a nullable inventory_name column after uid in inventory, and drops it on Down.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

[Migration(2606220646_00)]
public class AddInventoryNameColumn : Migration
{
    private const string TableName = "inventory";
    private const string ColumnName = "inventory_name";

    public override void Up()
    {
        // The existence check makes Up a no-op when the column is already there. The check in Down
        // does the same when the column is missing.
        if (!Schema.Table(TableName).Column(ColumnName).Exists())
        {
            Execute.Sql(@"
                ALTER TABLE inventory
                ADD COLUMN inventory_name VARCHAR(255) NULL AFTER uid;
            ");
        }
    }

    public override void Down()
    {
        if (Schema.Table(TableName).Column(ColumnName).Exists())
        {
            Execute.Sql(@"
                ALTER TABLE inventory
                DROP COLUMN inventory_name;
            ");
        }
    }
}
