/*
 * Supplies the ReserveModuleRenameMigration base with reserve module R11 and the PPE Items name,
 * table and page-flag prefix; its version precedes AddPpeItemsModuleSetup.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261202110000)]
    public class RenameR11ToPpeItems : ReserveModuleRenameMigration
    {
        protected override string ReserveModule => "R11";
        protected override string ModuleName => "PPE Items";
        protected override string TableName => "ppe_items";
        protected override string PageFlagPrefix => "PpeItems";
    }
}
