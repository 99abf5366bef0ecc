/*
 * Checks the migration that replaces GUID-style safety alert uids with uids built from short
 * codes, year and a serial. SafetyAlertUidBackfillRun brings the database to just before the
 * backfill and inserts two organisations with their sites, categories and six alerts. It then
 * reruns the backfill and maps each alert's description to its resulting uid, and the facts only
 * read that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IncidentReporter.Migrations.Migrations.sprint_40;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>
    /// Safety alerts put in just before the backfill's version, then the program's run of it.
    /// </summary>
    public sealed class SafetyAlertUidBackfillRun
    {
        public RunResult Run { get; }
        /// <summary>
        /// Keyed by description, which is unique among the inserted alerts.
        /// </summary>
        public Dictionary<string, string> Uids { get; }

        public SafetyAlertUidBackfillRun()
        {
            var backfill = MigrationProgram.VersionOf<BackfillSafetyAlertUidForOldRecords>();
            MigrationProgram.MigrateToJustBefore(backfill);

            // Short codes with punctuation and spaces: ab-c and pl 1 are expected as ABC and PL1
            // in the uid.
            var coded = Db.Insert("organisations", new { organisation_name = "Coded", short_code = "ab-c" });
            // This organisation and its category have no short codes, and its site's short code is
            // only a dash and spaces, so every part should fall back to its default.
            var plain = Db.Insert("organisations", new { organisation_name = "Plain" });
            var codedSite = Db.Insert("incident_locations", new { name = "Plant 1", organisation_id = coded, short_code = "pl 1" });
            var plainSite = Db.Insert("incident_locations", new { name = "Yard", organisation_id = plain, short_code = " - " });
            var codedCategory = Db.Insert("category_configurations", new { organisation_id = coded, module_id = 1, name = "Fire", short_code = "FIRE" });
            var plainCategory = Db.Insert("category_configurations", new { organisation_id = plain, module_id = 1, name = "Other" });

            void Alert(string description, long organisation, long site, long category, string uid, DateTime createdOn) =>
                Db.Insert("safety_alerts", new
                {
                    organisation_id = organisation, site_id = site, category_id = category, uid, description,
                    alert_state = "Open", reported_by = 1, alert_timestamp = createdOn, created_on = createdOn, created_by = 1, modified_by = 1,
                });

            // Inserted before the 1 March alert but created later; serials follow created_on, so
            // this alert gets 00002 and 1 March gets 00001.
            Alert("second of 2026", coded, codedSite, codedCategory, "6f1c2d3e-4a5b-4c6d-8e9f-a0b1c2d3e4f5", new DateTime(2026, 3, 2));
            // Upper-case hex still counts as a GUID and is expected to be replaced.
            Alert("first of 2026", coded, codedSite, codedCategory, "0A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D", new DateTime(2026, 3, 1));
            // A 2025 created_on gives year 25 and a separate serial count starting at 00001.
            Alert("of 2025", coded, codedSite, codedCategory, "11111111-2222-4333-8444-555555555555", new DateTime(2025, 6, 1));
            Alert("no codes", plain, plainSite, plainCategory, "aaaaaaaa-bbbb-4ccc-8ddd-eeeeeeeeeeee", new DateTime(2025, 12, 31));
            // Already in the new form and not GUID-shaped, so it is expected to be left as it is.
            Alert("new style", coded, codedSite, codedCategory, "SA/ABC/PL1/FIRE/26/00001", new DateTime(2026, 3, 3));
            // GUID-shaped but not hex, and expected to be left as it is.
            Alert("not hex", coded, codedSite, codedCategory, "zzzzzzzz-zzzz-zzzz-zzzz-zzzzzzzzzzzz", new DateTime(2026, 3, 4));

            MigrationProgram.MarkPending(backfill);
            Run = MigrationProgram.Run();
            Uids = Db.Rows("SELECT description, uid FROM safety_alerts").ToDictionary(row => (string)row[0], row => (string)row[1]);
        }
    }

    public class SafetyAlertUidBackfillTests : IClassFixture<SafetyAlertUidBackfillRun>
    {
        private readonly SafetyAlertUidBackfillRun run;

        public SafetyAlertUidBackfillTests(SafetyAlertUidBackfillRun run) => this.run = run;

        [Fact]
        public void BackfillGivesAGuidUidItsOrganisationSiteCategoryYearAndSerial()
        {
            Assert.True(run.Run.ExitCode == 0, run.Run.Error);
            // Organisation, site and category codes, then the two-digit year of created_on, then a
            // five-digit serial.
            Assert.Equal("ABC/PL1/FIRE/26/00001", run.Uids["first of 2026"]);
        }

        [Fact]
        public void OnlyUidsThatLookLikeGuidsAreReplaced()
        {
            Assert.Equal("SA/ABC/PL1/FIRE/26/00001", run.Uids["new style"]);
            Assert.Equal("zzzzzzzz-zzzz-zzzz-zzzz-zzzzzzzzzzzz", run.Uids["not hex"]);
        }

        [Fact]
        public void MissingOrBlankShortCodesFallBackToOrgSiteAndGen()
        {
            // ORG, SITE and GEN stand in for the missing or blank codes; year 25 comes from 31 Dec
            // 2025.
            Assert.Equal("ORG/SITE/GEN/25/00001", run.Uids["no codes"]);
        }

        [Fact]
        public void SerialsCountPerPrefixInCreatedOnOrder()
        {
            Assert.Equal("ABC/PL1/FIRE/26/00002", run.Uids["second of 2026"]);
            Assert.Equal("ABC/PL1/FIRE/25/00001", run.Uids["of 2025"]);
        }
    }
}
