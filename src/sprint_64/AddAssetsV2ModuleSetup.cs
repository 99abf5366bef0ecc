/*
 * Supplies the ReserveModuleSetupMigration base with the Assets V2 module name, assets_v2 table
 * and display name; runs after RenameR12ToAssetsV2.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261203110500)]
    public class AddAssetsV2ModuleSetup : ReserveModuleSetupMigration
    {
        protected override string ModuleName => "Assets V2";
        protected override string TableName => "assets_v2";
        protected override string DisplayName => "Assets V2";
    }
}
