/*
 * Drops the due_date column from inventory, checking for it first so Up and Down each succeed when
 * the column is already in the wanted state.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260604135000)]
    public class RemoveDueDateFromInventory : Migration
    {
        const string TableName = "inventory";
        const string ColumnName = "due_date";

        public override void Up()
        {
            if (Schema.Table(TableName).Column(ColumnName).Exists())
            {
                Delete.Column(ColumnName).FromTable(TableName);
            }
        }

        public override void Down()
        {
            if (!Schema.Table(TableName).Column(ColumnName).Exists())
            {
                // Rollback restores only an empty nullable datetime column; the dropped dates are
                // not recovered.
                Alter.Table(TableName).AddColumn(ColumnName).AsDateTime().Nullable();
            }
        }
    }
}
