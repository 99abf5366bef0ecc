/*
 * Supplies the ReserveModuleRenameMigration base with reserve module R12 and the Assets V2 name,
 * table and page-flag prefix; its version precedes AddAssetsV2ModuleSetup.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261203110000)]
    public class RenameR12ToAssetsV2 : ReserveModuleRenameMigration
    {
        protected override string ReserveModule => "R12";
        protected override string ModuleName => "Assets V2";
        protected override string TableName => "assets_v2";
        protected override string PageFlagPrefix => "AssetsV2";
    }
}
