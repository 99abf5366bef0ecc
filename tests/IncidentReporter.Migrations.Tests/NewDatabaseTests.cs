/*
 * Builds a new database from the baseline and runs the migration program on it once in the class
 * fixture. The tests check that first run, the ids of two added modules, and a second run that
 * must find nothing left to apply.
 */
using System.Linq;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>A new telmevo_staging from the baseline, and the program's first run on it.</summary>
    public sealed class NewDatabaseRun
    {
        /// <summary>
        /// Set when xUnit creates the fixture, so every test sees the same first run, and the
        /// second-run test always runs after it.
        /// </summary>
        public RunResult First { get; } = Start();

        private static RunResult Start()
        {
            Db.Recreate(withBaseline: true);
            return MigrationProgram.Run();
        }
    }

    public class NewDatabaseTests : IClassFixture<NewDatabaseRun>
    {
        private readonly NewDatabaseRun run;

        public NewDatabaseTests(NewDatabaseRun run) => this.run = run;

        [Fact]
        public void FirstRunAppliesAndRecordsEveryMigrationInTheBuild()
        {
            // Error is passed as the message so the program's error output is shown when the exit
            // code is not 0.
            Assert.True(run.First.ExitCode == 0, run.First.Error);
            Assert.EndsWith("Migration executed successfully.", run.First.Output.TrimEnd());
            Assert.Equal(MigrationProgram.Versions, MigrationProgram.AppliedVersions());
        }

        [Fact]
        public void ModulesAddedToOrganisationModulesTakeTheIdOfTheirAcmModule()
        {
            // Finds rows whose name matches an active acm_modules row but whose id differs, so an
            // empty result means both modules took the id of their acm module.
            Assert.Empty(Db.Rows("SELECT om.modules FROM organisation_modules om JOIN acm_modules am ON am.name = om.modules AND am.status = 1 " +
                "WHERE om.modules IN ('Safety Kaizen V2', 'Bulk Export') AND om.id <> am.id"));
        }

        [Fact]
        public void SecondRunRecognisesEveryAppliedVersionAndAppliesNothing()
        {
            var second = MigrationProgram.Run();

            Assert.Equal(0, second.ExitCode);
            Assert.Contains("Migration executed successfully.", second.Output);
            // The absence of any " migrating" line shows that no migration was started again.
            Assert.DoesNotContain(" migrating", second.Output);
            Assert.Equal(MigrationProgram.Versions, MigrationProgram.AppliedVersions());
        }
    }
}
