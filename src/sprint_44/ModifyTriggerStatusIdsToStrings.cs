/*
 * Changes trigger_from_status_id and trigger_to_status_id on org_module_trigger_configs from
 * integers to nullable 255-character strings, and back again on Down. Both directions do nothing
 * when the table is absent.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
    [Migration(260522120000, TransactionBehavior.Default)]
    public class ModifyTriggerStatusIdsToStrings : Migration
    {
        public override void Up()
        {
            // The check runs when the migration executes. A missing table skips the change, but
            // the version is still recorded as applied.
            if (Schema.Table("org_module_trigger_configs").Exists())
            {
                Alter.Table("org_module_trigger_configs")
                     .AlterColumn("trigger_from_status_id")
                     .AsString(255)
                     .Nullable()
                     .AlterColumn("trigger_to_status_id")
                     .AsString(255)
                     .Nullable();
            }
        }

        public override void Down()
        {
            // Going back to INT keeps the data only where each stored value is numeric text or
            // NULL.
            if (Schema.Table("org_module_trigger_configs").Exists())
            {
                Alter.Table("org_module_trigger_configs")
                     .AlterColumn("trigger_from_status_id")
                     .AsInt32()
                     .Nullable()
                     .AlterColumn("trigger_to_status_id")
                     .AsInt32()
                     .Nullable();
            }
        }
    }
}
