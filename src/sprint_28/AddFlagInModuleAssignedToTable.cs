/*
 * Adds a send_to_all_role_users byte column with default 0 to module_assigned_to_preferences, so
 * existing rows read 0; Down drops the column and its stored values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_28
{
    [Migration(251106112501, TransactionBehavior.None)]
    public class AddFlagInModuleAssignedToTable : Migration
    {
        public override void Up()
        {
            Alter.Table("module_assigned_to_preferences")
                .AddColumn("send_to_all_role_users")
                    .AsByte()
                    .WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("send_to_all_role_users")
                .FromTable("module_assigned_to_preferences");
        }
    }
}
