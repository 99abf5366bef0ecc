/*
 * Supplies the ReserveModuleSetupMigration base with the PPE Items module name, ppe_items table
 * and display name; runs after RenameR11ToPpeItems.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261202110500)]
    public class AddPpeItemsModuleSetup : ReserveModuleSetupMigration
    {
        protected override string ModuleName => "PPE Items";
        protected override string TableName => "ppe_items";
        protected override string DisplayName => "PPE Items";
    }
}
