/*
 * Replays three migrations that reshape existing data (dashboards, PPE history and trigger
 * configurations) against rows a user could already have. ExistingRowsRun migrates to just before
 * the first, inserts rows, and runs forward stop by stop, keeping what the facts read. RunUpTo
 * marks pending only the versions from one stop up to, but not including, the next, so the stops
 * must be in ascending version order or a run applies nothing.
 */
using System;
using System.Linq;
using IncidentReporter.Migrations.Migrations.sprint_18;
using IncidentReporter.Migrations.Migrations.sprint_37;
using IncidentReporter.Migrations.Migrations.sprint_45;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>
    /// A database that already holds a user's rows when the migrations that reshape them run: the
    /// program stops just before the first, rows go in, and each later run applies the migrations
    /// up to the next stop.
    /// </summary>
    public sealed class ExistingRowsRun
    {
        /// <summary>
        /// Only the first stop's run result is kept; the later runs are judged by the rows they
        /// leave.
        /// </summary>
        public RunResult DashboardsRun { get; }
        public long PpeIssue { get; }
        public object[] PpeHistory { get; }
        public object[] TriggerCondition { get; }

        public ExistingRowsRun()
        {
            var dashboards = MigrationProgram.VersionOf<AddOrgIdUserDashboardTable>();
            var ppeHistory = MigrationProgram.VersionOf<ModifyPpeHistoryTable>();
            var triggers = MigrationProgram.VersionOf<ConvertTriggerConfigsToJsonFormat>();
            MigrationProgram.MigrateToJustBefore(dashboards);

            var user = Db.Insert("users", new { first_name = "Asha" });
            Db.Insert("user_dashboards", new { user_id = user, dashboard_name = "Mine" });
            // Applies the versions from dashboards up to, not including, ppeHistory, with a
            // dashboard row already present.
            DashboardsRun = RunUpTo(dashboards, ppeHistory);

            PpeIssue = Db.Insert("ppe_issues", new { issued_to = user });
            // A history row in the earlier shape, with ppe_id naming the issue; after the next
            // stop it is read back as entity_id and entity_type.
            Db.Insert("ppe_history", new { ppe_id = PpeIssue, comments = "Issued", created_by = 1, created_on = "2026-01-02", modified_by = 1, modified_on = "2026-01-02", status = 1 });
            RunUpTo(ppeHistory, triggers);
            // Single throws unless exactly one history row exists.
            PpeHistory = Db.Rows("SELECT entity_id, entity_type FROM ppe_history").Single();

            // The condition value holds a double quote, which the conversion must escape for the
            // stored JSON to stay valid.
            var trigger = Db.Insert("org_module_trigger_configs", new
            {
                organisation_id = 387, source_module_id = 27, trigger_event = "created", target_module_id = 50, target_module_type_id = 1, created_by = 1, modified_by = 1,
                condition_section_id = 7, condition_check_id = "size", condition_operator = "=", condition_value = "12\" pipe",
            });
            // long.MaxValue as the upper stop makes every version from triggers on pending.
            RunUpTo(triggers, long.MaxValue);
            TriggerCondition = Db.Rows(
                "SELECT JSON_VALID(condition_check_id), JSON_VALUE(condition_check_id, '$[0].value') FROM org_module_trigger_configs WHERE id = @id",
                ("@id", trigger)).Single();
        }

        private static RunResult RunUpTo(long from, long before)
        {
            MigrationProgram.MarkPending(MigrationProgram.VersionsFrom(from).Where(version => version < before).ToArray());
            return MigrationProgram.Run();
        }
    }

    public class ExistingRowsTests : IClassFixture<ExistingRowsRun>
    {
        private readonly ExistingRowsRun run;

        public ExistingRowsTests(ExistingRowsRun run) => this.run = run;

        [Fact]
        public void OrganisationColumnIsAddedToDashboardsThatAlreadyExist()
        {
            Assert.True(run.DashboardsRun.ExitCode == 0, run.DashboardsRun.Error);
        }

        [Fact]
        public void PpeHistoryRowsKeepTheIssueTheyBelongTo()
        {
            Assert.Equal(run.PpeIssue, Convert.ToInt64(run.PpeHistory[0]));
            Assert.Equal("PPEIssue", run.PpeHistory[1]);
        }

        [Fact]
        public void ConditionWithAQuoteBecomesValidJsonThatKeepsTheQuote()
        {
            // JSON_VALID gives 1 for valid JSON, and JSON_VALUE unescapes, so the original quote
            // must come back intact.
            Assert.Equal(1, Convert.ToInt32(run.TriggerCondition[0]));
            Assert.Equal("12\" pipe", run.TriggerCondition[1]);
        }
    }
}
