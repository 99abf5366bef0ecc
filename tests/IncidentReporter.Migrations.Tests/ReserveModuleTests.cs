/*
 * Checks how the sprint migrations turn the reserve modules r7, r9 and r10 into named modules,
 * carrying over their tables, module rows, preference keys, table configs and id mappings.
 * ReserveModuleRun, the shared class fixture, stops the program just before the first rename and
 * seeds old-named rows. It then runs the rest, records the resulting database state in its
 * properties, and re-runs four set-up migrations, counting rows before and after. The tests only
 * read those properties, so they depend on that single sequence of runs.
 */
using System.Collections.Generic;
using System.Linq;
using IncidentReporter.Migrations.Migrations.sprint_62;
using IncidentReporter.Migrations.Migrations.sprint_64;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>
    /// Rows for the reserve modules put in just before the first rename (R7, sprint_62), after the
    /// sprint_58 migrations made the r7 to r12 tables and modules. The program's run then applies
    /// every rename and set-up; the set-ups are run once more after that.
    /// </summary>
    public sealed class ReserveModuleRun
    {
        public RunResult Run { get; }
        public RunResult SetUpAgain { get; }
        /// <summary>
        /// Ids of the active R10 and app-R10 modules, read before the renames so the same rows can
        /// be found again afterwards.
        /// </summary>
        public long ActiveR10 { get; }
        public long AppR10 { get; }
        /// <summary>
        /// A lower-case r10 row with status 0. The tests expect it to be renamed, yet left out of
        /// every set-up table.
        /// </summary>
        public long InactiveR10 { get; }
        public Dictionary<long, (string Name, string Description)> Modules { get; }
        public List<string> OrganisationModules { get; }
        /// <summary>
        /// Comes from the only organisation_preferences row; Assert.Single stops the fixture if
        /// more rows exist.
        /// </summary>
        public (string Preferences, string PageFlags) Preferences { get; }
        public List<object[]> Mappings { get; }
        public List<object[]> Configs { get; }
        public List<object[]> Lookups { get; }
        /// <summary>
        /// Keyed by renamed table. Each list holds the uid, state and state type id of the records
        /// that are still joined to their checks rows.
        /// </summary>
        public Dictionary<string, List<object[]>> Records { get; } = new();
        public List<string> ForeignKeys { get; }
        /// <summary>
        /// Row counts of module_id_table_mapping, module_table_configs and acm_app_modules_lookup,
        /// in that order.
        /// </summary>
        public int[] SetUpRowCounts { get; }
        public int[] SetUpRowCountsAfterSecondRun { get; }

        public ReserveModuleRun()
        {
            var firstRename = MigrationProgram.VersionOf<RenameR7ToNonConformanceReport>();
            // Stopping before the R7 rename leaves the r7 to r12 tables in place, so rows under
            // the old names can still be inserted.
            MigrationProgram.MigrateToJustBefore(firstRename);

            ActiveR10 = ModuleId("R10");
            AppR10 = ModuleId("app-R10");
            InactiveR10 = Db.Insert("acm_modules", new { name = "r10", description = "r10 Module", status = 0 });
            // A lower-case app-r10 row tests whether the organisation_modules rename ignores case.
            Db.Insert("organisation_modules", new { modules = "app-r10", is_mandatory = 0, is_visible = 0 });
            // R10 and r10 are whole values and the tests expect them renamed; R100 and xR10 only
            // contain R10 and must stay. Page flag keys that start with R10 are expected to
            // change, while R100_SSC stays.
            Db.Insert("organisation_preferences", new
            {
                org_id = 387,
                preferences = "{\"menu\":[\"R10\",\"r10\",\"R100\"],\"title\":\"xR10\"}",
                page_flags = "{\"R10UIDFormatOptions\":1,\"R10TypeShortCode\":\"A\",\"R10_SSC\":true,\"R100_SSC\":false}",
            });
            // An R10 mapping already exists, so the set-up must not add a second one. The R9
            // mapping is expected to follow the PPE Issuance V2 table rename.
            Db.Insert("module_id_table_mapping", new { module_id = ActiveR10, table_name = "r10_checks", entity_id_column_name = "r10_id", created_by = 1, modified_by = 1 });
            Db.Insert("module_id_table_mapping", new { module_id = ModuleId("R9"), table_name = "r9_checks", entity_id_column_name = "r9_id", created_by = 1, modified_by = 1 });
            // Configs for the fixed module ids 27 and 50, one with a checks table (r10) and one
            // without (r11), show that both kinds follow the table renames.
            Db.Insert("module_table_configs", new { acm_module_id = 27, table_name = "r10", name_column = "uid", module_display_name = "R10", checks_table = "r10_checks", checks_id_column = "r10_id", created_by = 1, modified_by = 1 });
            Db.Insert("module_table_configs", new { acm_module_id = 50, table_name = "r11", name_column = "uid", module_display_name = "R11", created_by = 1, modified_by = 1 });

            var site = Db.Insert("incident_locations", new { name = "Plant", organisation_id = 387 });
            var category = Db.Insert("category_configurations", new { organisation_id = 387, module_id = 1, name = "Reserve" });
            foreach (var reserve in new[] { "r7", "r9", "r10" })
            {
                // Column names depend on the reserve, so a dictionary is used instead of an
                // anonymous type. Each record gets one checks row that points back to it through
                // its reserve-prefixed id column.
                var id = Db.Insert(reserve, new Dictionary<string, object>
                {
                    ["uid"] = reserve.ToUpperInvariant() + "-1", ["organisation_id"] = 387, ["site_id"] = site, ["category_id"] = category,
                    [reserve + "_state"] = "Open", [reserve + "_state_type_id"] = 1, ["created_by"] = 1, ["modified_by"] = 1,
                });
                Db.Insert(reserve + "_checks", new Dictionary<string, object>
                {
                    [reserve + "_id"] = id, ["organisation_id"] = 387, ["checks"] = "[]", ["created_by"] = 1, ["modified_by"] = 1,
                });
            }

            // The versions from the first rename onwards are marked pending, and the Run that
            // follows applies them over the seeded rows.
            MigrationProgram.MarkPending(MigrationProgram.VersionsFrom(firstRename));
            Run = MigrationProgram.Run();

            Modules = Db.Rows("SELECT id, name, description FROM acm_modules").ToDictionary(row => System.Convert.ToInt64(row[0]), row => ((string)row[1], (string)row[2]));
            OrganisationModules = Db.Rows("SELECT modules FROM organisation_modules").Select(row => (string)row[0]).ToList();
            var preferences = Assert.Single(Db.Rows("SELECT preferences, page_flags FROM organisation_preferences"));
            Preferences = ((string)preferences[0], (string)preferences[1]);
            Mappings = Db.Rows("SELECT module_id, table_name, entity_id_column_name FROM module_id_table_mapping ORDER BY id");
            Configs = Db.Rows("SELECT acm_module_id, table_name, checks_table, checks_id_column, module_display_name FROM module_table_configs ORDER BY id");
            Lookups = Db.Rows("SELECT acm_portal_module_id, acm_app_module_id FROM acm_app_modules_lookup");
            // For all three renamed tables the table and the state prefix are the same. The join
            // keeps only those records whose checks row still points to them.
            foreach (var (table, state) in new[] { ("non_conformance_report", "non_conformance_report"), ("ppe_issuance_v2", "ppe_issuance_v2"), ("activities_v2", "activities_v2") })
            {
                Records[table] = Db.Rows($"SELECT r.uid, r.{state}_state, r.{state}_state_type_id FROM {table}_checks c JOIN {table} r ON r.id = c.{state}_id");
            }
            // Each foreign key in the current schema is read as "child>parent", so the tests can
            // check that each checks table still references its record table.
            ForeignKeys = Db.Rows("SELECT CONCAT(table_name, '>', referenced_table_name) FROM information_schema.referential_constraints WHERE constraint_schema = DATABASE()")
                .Select(row => (string)row[0]).ToList();

            SetUpRowCounts = SetUpRows();
            // Running the four set-ups again on a database that has already been set up shows
            // whether they add rows a second time.
            MigrationProgram.MarkPending(
                MigrationProgram.VersionOf<AddPpeIssuanceV2ModuleSetup>(), MigrationProgram.VersionOf<AddActivitiesModuleSetup>(),
                MigrationProgram.VersionOf<AddPpeItemsModuleSetup>(), MigrationProgram.VersionOf<AddAssetsV2ModuleSetup>());
            SetUpAgain = MigrationProgram.Run();
            SetUpRowCountsAfterSecondRun = SetUpRows();
        }

        /// <summary>
        /// Filters on status 1, so inactive rows with the same name are not returned.
        /// </summary>
        private static long ModuleId(string name) =>
            System.Convert.ToInt64(Db.Scalar("SELECT id FROM acm_modules WHERE name = @name AND status = 1", ("@name", name)));

        private static int[] SetUpRows() => new[] { "module_id_table_mapping", "module_table_configs", "acm_app_modules_lookup" }
            .Select(table => System.Convert.ToInt32(Db.Scalar($"SELECT COUNT(*) FROM {table}"))).ToArray();
    }

    public class ReserveModuleTests : IClassFixture<ReserveModuleRun>
    {
        private readonly ReserveModuleRun run;

        public ReserveModuleTests(ReserveModuleRun run) => this.run = run;

        [Fact]
        public void ReserveModuleMovesToItsRealNameWithItsTablesAndRows()
        {
            Assert.True(run.Run.ExitCode == 0, run.Run.Error);
            Assert.Equal(("Activities", "Activities Module"), run.Modules[run.ActiveR10]);
            // The expected value 1u means the state type id comes back from the database as an
            // unsigned value.
            Assert.Equal(new object[] { "R10-1", "Open", 1u }, Assert.Single(run.Records["activities_v2"]));
            Assert.Contains("activities_v2_checks>activities_v2", run.ForeignKeys);
        }

        [Fact]
        public void ModuleRowsInEitherCasingAndTheirAppRowsAreRenamed()
        {
            Assert.Equal(("app-Activities", "App Activities Module"), run.Modules[run.AppR10]);
            Assert.Equal(("Activities", "Activities Module"), run.Modules[run.InactiveR10]);
            Assert.Contains("Activities", run.OrganisationModules);
            Assert.Contains("app-Activities", run.OrganisationModules);
            // Upper-casing each name catches any R10 or r10 left behind, including in the app row.
            Assert.DoesNotContain(run.OrganisationModules, name => name.ToUpperInvariant().Contains("R10"));
        }

        [Fact]
        public void PreferenceValuesAndPageFlagsAreRenamedOnlyWhereTheWholeNameMatches()
        {
            Assert.Equal("{\"menu\":[\"Activities\",\"Activities\",\"R100\"],\"title\":\"xR10\"}", run.Preferences.Preferences);
            Assert.Equal("{\"ActivitiesUIDFormatOptions\":1,\"ActivitiesTypeShortCode\":\"A\",\"Activities_SSC\":true,\"R100_SSC\":false}", run.Preferences.PageFlags);
        }

        [Fact]
        public void TableConfigsAndIdMappingsFollowTheRenamedTables()
        {
            // The display names stay R10 and R11: the renames change these configs' table columns,
            // not their display names.
            Assert.Contains(new object[] { 27, "activities_v2", "activities_v2_checks", "activities_v2_id", "R10" }, run.Configs);
            Assert.Contains(new object[] { 50, "ppe_items", null, null, "R11" }, run.Configs);
            // Mappings are ordered by id, so the first is the R10 mapping inserted first. The
            // range drops the second mapping's module id.
            Assert.Equal(new object[] { (int)run.ActiveR10, "activities_v2_checks", "activities_v2_id" }, run.Mappings.First());
            Assert.Equal(new object[] { "ppe_issuance_v2_checks", "ppe_issuance_v2_id" }, run.Mappings[1][1..]);
        }

        [Fact]
        public void SetUpRegistersOnlyTheActiveModuleAndKeepsAnExistingMapping()
        {
            // Alongside the renamed config keyed 27, the set-up adds its own config named
            // Activities for the active module.
            Assert.Contains(new object[] { (int)run.ActiveR10, "activities_v2", "activities_v2_checks", "activities_v2_id", "Activities" }, run.Configs);
            Assert.Contains(new object[] { (int)run.ActiveR10, (int)run.AppR10 }, run.Lookups);
            // Exactly one mapping for the active module shows that the set-up kept the seeded
            // mapping and did not add another.
            Assert.Single(run.Mappings, mapping => (int)mapping[0] == run.ActiveR10);
            Assert.DoesNotContain(run.Mappings, mapping => (int)mapping[0] == run.InactiveR10);
            Assert.DoesNotContain(run.Configs, config => (int)config[0] == run.InactiveR10);
            Assert.DoesNotContain(run.Lookups, lookup => (int)lookup[0] == run.InactiveR10);
        }

        [Fact]
        public void SetUpRunAgainAddsNothing()
        {
            Assert.True(run.SetUpAgain.ExitCode == 0, run.SetUpAgain.Error);
            // The output shows that the activities set-up really ran again, so the equal counts
            // below come from a second run.
            Assert.Contains("AddActivitiesModuleSetup migrated", run.SetUpAgain.Output);
            Assert.Equal(run.SetUpRowCounts, run.SetUpRowCountsAfterSecondRun);
        }

        [Fact]
        public void SprintMigrationsMoveR7R8AndR9ToTheirNamesAndTables()
        {
            // Modules are matched by their full name and description pair. Records were seeded
            // only for r7 and r9 among these, so only those two are checked in Records and
            // ForeignKeys.
            Assert.Contains(run.Modules.Values, module => module == ("Non-Conformance Report", "Non-Conformance Report Module"));
            Assert.Contains(run.Modules.Values, module => module == ("app-Safety Committee Meeting", "App Safety Committee Meeting Module"));
            Assert.Contains(run.Modules.Values, module => module == ("PPE Issuance V2", "PPE Issuance V2 Module"));
            Assert.Equal(new object[] { "R7-1", "Open", 1u }, Assert.Single(run.Records["non_conformance_report"]));
            Assert.Equal(new object[] { "R9-1", "Open", 1u }, Assert.Single(run.Records["ppe_issuance_v2"]));
            Assert.Contains("non_conformance_report_checks>non_conformance_report", run.ForeignKeys);
            Assert.Contains("ppe_issuance_v2_checks>ppe_issuance_v2", run.ForeignKeys);
        }
    }
}
