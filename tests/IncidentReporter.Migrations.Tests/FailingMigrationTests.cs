/*
 * Runs the program against an empty database with no baseline and expects the first migration to
 * fail on the missing attachments table, roll back, exit with 255 and leave Version_Info empty.
 */
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    public class FailingMigrationTests
    {
        [Fact]
        public void RunOnDatabaseWithoutBaselineStopsAtFirstMigrationAndRollsItBack()
        {
            Db.Recreate(withBaseline: false);

            var result = MigrationProgram.Run();

            Assert.Equal(255, result.ExitCode);
            Assert.Contains("Migration failed: Table 'telmevo_staging.attachments' doesn't exist", result.Error);
            Assert.Contains("Rolling back transaction", result.Output);
            Assert.Empty(MigrationProgram.AppliedVersions());
        }
    }
}
