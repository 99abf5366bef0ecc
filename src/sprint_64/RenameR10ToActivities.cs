/*
 * Supplies the ReserveModuleRenameMigration base with reserve module R10 and the Activities name,
 * table and page-flag prefix; its version precedes AddActivitiesModuleSetup.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261201100000)]
    public class RenameR10ToActivities : ReserveModuleRenameMigration
    {
        protected override string ReserveModule => "R10";
        protected override string ModuleName => "Activities";
        protected override string TableName => "activities_v2";
        protected override string PageFlagPrefix => "Activities";
    }
}
