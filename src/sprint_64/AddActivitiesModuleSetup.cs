/*
 * Supplies the ReserveModuleSetupMigration base with the Activities module name, its activities_v2
 * table and display name; its version sorts after RenameR10ToActivities.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261201100500)]
    public class AddActivitiesModuleSetup : ReserveModuleSetupMigration
    {
        protected override string ModuleName => "Activities";
        protected override string TableName => "activities_v2";
        protected override string DisplayName => "Activities";
    }
}
