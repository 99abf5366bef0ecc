/*
 * Builds one Kolkata organisation with audits whose date columns and date checks disagree in
 * chosen ways, then reruns the audit-date reconciliation migrations and checks what they did.
 * AuditDatesRun does all the database work once in its constructor and stores snapshots of the
 * audits before and after each run in its properties. AuditDatesReconciliationTests only reads
 * those snapshots, so the facts share one setup and their order does not matter. The constructor's
 * order does matter: the 262 run comes first so its snapshot can be compared with Before, and the
 * time zone is removed only after the successful 264 run has been captured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IncidentReporter.Migrations.Migrations.sprint_64;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>
    /// Organisation 264 in Asia/Kolkata (UTC+05:30), with audits on a fully migrated database. The
    /// reconciliations are run again by taking their versions out of Version_Info: first 262's,
    /// for an organisation that does not exist, then 264's, then 264's once more after its time
    /// zone is gone.
    /// </summary>
    public sealed class AuditDatesRun
    {
        /// <summary>
        /// Given as the explicit id of the inserted organisation; no row gets 262, which the first
        /// rerun relies on.
        /// </summary>
        private const int Organisation = 264;
        /// <summary>
        /// Single-quoted JSON that Json makes valid: section s1 with an empty date check c1 and an
        /// empty date-time check c2. The start check added to the missing audit is expected to have
        /// c1's Id, Check and Type.
        /// </summary>
        private const string Category =
            "{'Sections':[{'SectionId':'s1','Checks':[" +
            "{'Id':'c1','Check':'Start Date','Type':'date','Value':''}," +
            "{'Id':'c2','Check':'End Date','Type':'date-time','Value':''}]}]}";

        /// <summary>
        /// Keyed by audit uid, one entry per audit with its single checks row: the two date
        /// columns, which the expected values treat as UTC, and the raw checks text.
        /// </summary>
        public Dictionary<string, (DateTime? Start, DateTime? End, string Checks)> Before { get; }
        public Dictionary<string, (DateTime? Start, DateTime? End, string Checks)> After { get; }
        /// <summary>
        /// Both checks rows of the two-rows audit in id order: index 0 is the row with empty dates,
        /// index 1 the row holding 12-May-2026.
        /// </summary>
        public List<string> TwoChecksRowsBefore { get; }
        public List<string> TwoChecksRowsAfter { get; }
        /// <summary>
        /// Result of rerunning only the 262 migration; AfterMissingOrganisation is read right after
        /// it.
        /// </summary>
        public RunResult MissingOrganisationRun { get; }
        public Dictionary<string, (DateTime? Start, DateTime? End, string Checks)> AfterMissingOrganisation { get; }
        public RunResult Run { get; }
        /// <summary>
        /// Result of rerunning 264's migration after the organisation's timezone_id is set to NULL;
        /// AppliedAfterNoTimeZone then shows whether its version was recorded.
        /// </summary>
        public RunResult NoTimeZoneRun { get; }
        public List<long> AppliedAfterNoTimeZone { get; }

        public AuditDatesRun()
        {
            // A full successful run records every migration, both reconciliations included, before
            // any test row exists, so the reconciliations see these rows only on the reruns below.
            Db.Recreate(withBaseline: true);
            MigrationProgram.RunSucceeding();

            // Every expected value in the tests is this zone's offset away from the stored column;
            // for example, local midnight on 12 May is 11 May 18:30 in the column.
            var zone = Db.Insert("timezones", new { timezone_code = "Asia/Kolkata" });
            Db.Insert("organisations", new { id = Organisation, organisation_name = "Org 264", status = 1, timezone_id = zone });
            var site = Db.Insert("incident_locations", new { name = "Plant", organisation_id = Organisation });
            var category = Db.Insert("category_configurations", new { organisation_id = Organisation, module_id = 1, name = "Audit", configuration = Json(Category) });

            // Inserts an audit with the given uid, columns and checks text, plus exactly one
            // audit_checks_v2 row for it, and returns the audit id.
            long Audit(string uid, DateTime? start, DateTime? end, string checks)
            {
                var id = Db.Insert("audits_v2", new
                {
                    uid, organisation_id = Organisation, site_id = site, category_id = category, start_date = start, end_date = end,
                    audit_state = "Open", audit_state_type_id = 1, created_by = 1, modified_by = 1,
                });
                Db.Insert("audit_checks_v2", new { audit_id = id, organisation_id = Organisation, checks, created_by = 1, modified_by = 1 });
                return id;
            }

            // Date-only values: the start column should become local midnight, 2026-05-11 18:30,
            // and the end column the last second of the local day, 2026-05-12 18:29:59.
            Audit("dates", null, null, Checks("{'Id':'c1','Check':'Start Date','Type':'date','Value':'12-May-2026'},{'Id':'c2','Check':'End Date','Type':'date','Value':'12-May-2026'}"));
            // The start carries +02:00, so 08:00 becomes 06:00 UTC; the end has no offset and is
            // read as Kolkata wall time, 20:00 − 05:30 = 14:30. The check names differ from the
            // category's, yet both are expected to be used.
            Audit("moments", null, null, Checks("{'Id':'c1','Check':'From Date and Time','Type':'date-time','Value':'2026-05-12T08:00:00+02:00'},{'Id':'c2','Check':'end date','Type':'date-time','Value':'2026-05-12T20:00:00'}"));
            // Empty checks with set columns go the other way: 04:00 UTC is 09:30 local on 1 May,
            // written as 01-May-2026; 12:00 UTC on 2 May is 17:30 local, written as
            // 2026-05-02T17:30:00.
            Audit("empty", new DateTime(2026, 5, 1, 4, 0, 0), new DateTime(2026, 5, 2, 12, 0, 0), Checks("{'Id':'c1','Check':'Start Date','Type':'date','Value':''},{'Id':'c2','Check':'End Date','Type':'date-time','Value':''}"));
            // There is no c1 in s1, so the start check is expected to be appended from the
            // category as 03-May-2026; end_date is null and no end check is expected.
            Audit("missing", new DateTime(2026, 5, 3, 0, 0, 0), null, Checks("{'Id':'n','Check':'Notes','Type':'text','Value':'n'}"));
            // The checks hold only section s2, so c1 has no s1 to go into.
            Audit("no-section", new DateTime(2026, 5, 3, 0, 0, 0), null, Json("{'Sections':[{'SectionId':'s2','Checks':[]}]}"));
            // Id C1 differs from c1 only in case, and the run is expected to treat c1 as already
            // used.
            Audit("id-taken", new DateTime(2026, 5, 3, 0, 0, 0), null, Checks("{'Id':'C1','Check':'Auditor','Type':'text','Value':'A'}"));
            // Passed without Json, so the text stays single-quoted and cut off; it is not JSON and
            // is expected to come through unchanged.
            Audit("not-json", new DateTime(2026, 5, 4, 0, 0, 0), null, "{'Sections': [");
            Audit("not-a-date", new DateTime(2026, 5, 4, 0, 0, 0), null, Checks("{'Id':'c1','Check':'Start Date','Type':'date','Value':'soon'}"));
            // This first checks row of two-rows has empty dates and is expected to be filled from
            // the columns; its Notes value a identifies it afterwards.
            var twoRows = Audit("two-rows", new DateTime(2026, 5, 1, 4, 0, 0), new DateTime(2026, 5, 2, 12, 0, 0), Checks("{'Id':'c1','Check':'Start Date','Type':'date','Value':''},{'Id':'c2','Check':'End Date','Type':'date','Value':''},{'Id':'n','Check':'Notes','Type':'text','Value':'a'}"));
            // The second row's dates and Notes b must survive exactly as written, showing each row
            // is handled on its own.
            Db.Insert("audit_checks_v2", new { audit_id = twoRows, organisation_id = Organisation, checks = Checks("{'Id':'c1','Check':'Start Date','Type':'date','Value':'12-May-2026'},{'Id':'c2','Check':'End Date','Type':'date','Value':'12-May-2026'},{'Id':'n','Check':'Notes','Type':'text','Value':'b'}"), created_by = 1, modified_by = 1 });
            List<string> TwoChecksRows() => Db.Rows("SELECT checks FROM audit_checks_v2 WHERE audit_id = @id ORDER BY id", ("@id", twoRows)).Select(row => (string)row[0]).ToList();
            Before = Audits();
            TwoChecksRowsBefore = TwoChecksRows();

            // Deleting just this version from Version_Info makes the next run apply only the 262
            // migration, because every other version is still recorded.
            MigrationProgram.MarkPending(MigrationProgram.VersionOf<ReconcileOrg262AuditDates>());
            MissingOrganisationRun = MigrationProgram.Run();
            AfterMissingOrganisation = Audits();

            MigrationProgram.MarkPending(MigrationProgram.VersionOf<ReconcileOrg264AuditDates>());
            Run = MigrationProgram.Run();
            After = Audits();
            TwoChecksRowsAfter = TwoChecksRows();

            // This comes last because the run is expected to fail and leave 264's version
            // unrecorded.
            Db.Execute("UPDATE organisations SET timezone_id = NULL WHERE id = @id", ("@id", Organisation));
            MigrationProgram.MarkPending(MigrationProgram.VersionOf<ReconcileOrg264AuditDates>());
            NoTimeZoneRun = MigrationProgram.Run();
            AppliedAfterNoTimeZone = MigrationProgram.AppliedVersions();
        }

        /// <summary>
        /// Lets JSON be written inline with single quotes; as a result, no value can itself contain
        /// an apostrophe.
        /// </summary>
        private static string Json(string singleQuoted) => singleQuoted.Replace('\'', '"');

        /// <summary>
        /// Wraps check objects in the one-section s1 shape the category uses.
        /// </summary>
        private static string Checks(string checks) => Json("{'Sections':[{'SectionId':'s1','Checks':[" + checks + "]}]}");

        /// <summary>
        /// Joins each audit to its checks rows. two-rows is excluded because its two rows would
        /// repeat the uid and make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, (DateTime?, DateTime?, string)> Audits() =>
            Db.Rows("SELECT a.uid, a.start_date, a.end_date, c.checks FROM audits_v2 a JOIN audit_checks_v2 c ON c.audit_id = a.id WHERE a.uid <> 'two-rows'")
                .ToDictionary(row => (string)row[0], row => ((DateTime?)row[1], (DateTime?)row[2], (string)row[3]));
    }

    public class AuditDatesReconciliationTests : IClassFixture<AuditDatesRun>
    {
        private readonly AuditDatesRun run;

        public AuditDatesReconciliationTests(AuditDatesRun run) => this.run = run;

        /// <summary>
        /// Returns the first section's Checks array. DateParseHandling.None keeps date-like values
        /// as their original strings, so asserts compare exactly what the migration wrote.
        /// </summary>
        private static JArray ChecksOf(string json) =>
            (JArray)JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })["Sections"][0]["Checks"];

        [Fact]
        public void ReconciliationSetsColumnsFromDateChecksAndFillsEmptyChecksFromColumns()
        {
            Assert.True(run.Run.ExitCode == 0, run.Run.Error);
            Assert.Equal(new DateTime(2026, 5, 11, 18, 30, 0), run.After["dates"].Start);

            var empty = ChecksOf(run.After["empty"].Checks);
            Assert.Equal("01-May-2026", (string)empty[0]["Value"]);
            Assert.Equal("2026-05-02T17:30:00", (string)empty[1]["Value"]);
            // Filling checks from the columns must leave the columns themselves unchanged.
            Assert.Equal(run.Before["empty"].Start, run.After["empty"].Start);
            Assert.Equal(run.Before["empty"].End, run.After["empty"].End);
        }

        [Fact]
        public void DateOnlyEndMeansLastSecondOfLocalDayAndOffsetsAndWallClockTimesAreHonoured()
        {
            Assert.Equal(new DateTime(2026, 5, 12, 18, 29, 59), run.After["dates"].End);
            Assert.Equal(new DateTime(2026, 5, 12, 6, 0, 0), run.After["moments"].Start);
            Assert.Equal(new DateTime(2026, 5, 12, 14, 30, 0), run.After["moments"].End);
        }

        [Fact]
        public void EachActiveChecksRowOfAnAuditKeepsItsOwnRecord()
        {
            var filled = ChecksOf(run.TwoChecksRowsAfter[0]);

            // Row 1 must be exactly its old text, while row 0 below must have had its empty start
            // filled.
            Assert.Equal(run.TwoChecksRowsBefore[1], run.TwoChecksRowsAfter[1]);
            Assert.NotEqual("", (string)filled[0]["Value"]);
            // Notes a shows that the filled row is still the first row's own record.
            Assert.Equal("a", (string)filled[2]["Value"]);
        }

        [Fact]
        public void MissingCheckIsAddedFromTheCategoryIntoItsSection()
        {
            var checks = ChecksOf(run.After["missing"].Checks);

            // The count is Notes plus the added check. The added check goes last, with the
            // category's Id, Check and Type and a value taken from start_date.
            Assert.Equal(2, checks.Count);
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"Id\":\"c1\",\"Check\":\"Start Date\",\"Type\":\"date\",\"Value\":\"03-May-2026\"}"), checks[1]));
            Assert.Equal(run.Before["missing"].Start, run.After["missing"].Start);
            Assert.Null(run.After["missing"].End);
        }

        [Fact]
        public void MissingCheckIsNotAddedWhenItsSectionIsMissingOrItsIdIsTaken()
        {
            Assert.Equal(run.Before["no-section"], run.After["no-section"]);
            Assert.Equal(run.Before["id-taken"], run.After["id-taken"]);
            Assert.Contains("start date check not added, section s1 is not in the audit.", run.Run.Output);
            Assert.Contains("start date check not added, check id c1 is already used in the audit.", run.Run.Output);
        }

        [Fact]
        public void ChecksThatAreNotJsonAndValuesThatAreNotDatesAreLeftAsTheyAre()
        {
            Assert.Equal(run.Before["not-json"], run.After["not-json"]);
            Assert.Equal(run.Before["not-a-date"], run.After["not-a-date"]);
            Assert.Contains("the start date check holds 'soon', which is not a date, left as it is.", run.Run.Output);
        }

        [Fact]
        public void OrganisationThatDoesNotExistChangesNothing()
        {
            // A missing organisation is not an error: exit code 0 and no audit changed.
            Assert.Equal(0, run.MissingOrganisationRun.ExitCode);
            Assert.Contains("Org 262 not found, nothing to reconcile.", run.MissingOrganisationRun.Output);
            Assert.Equal(run.Before, run.AfterMissingOrganisation);
        }

        [Fact]
        public void OrganisationWithoutTimeZoneFailsTheRun()
        {
            // 255 is the failure exit code also seen in FailingMigrationTests; the version must be
            // absent from Version_Info afterwards.
            Assert.Equal(255, run.NoTimeZoneRun.ExitCode);
            Assert.Contains("Migration failed: Organisation 264 has no time zone.", run.NoTimeZoneRun.Error);
            Assert.DoesNotContain(MigrationProgram.VersionOf<ReconcileOrg264AuditDates>(), run.AppliedAfterNoTimeZone);
        }
    }
}
