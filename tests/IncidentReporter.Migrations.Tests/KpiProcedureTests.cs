/*
 * Runs the KPI stored procedures that the migration program installs against one shared database,
 * and checks the numbers and ratings they write. KpiProcedureRun is the class fixture: it rebuilds
 * the database from the baseline and runs the program once, before any test. Each test builds its
 * own organisation through NewPlantKpi or NewEmployeeKpi, so the tests can share that database
 * without reading each other's rows. A test then adds tasks or incidents, calls a procedure
 * through the record's Call method and compares the site_kpis or user_kpis rows it reads back.
 */
using System;
using System.Linq;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>A new telmevo_staging on which the program has installed the KPI procedures.</summary>
    public sealed class KpiProcedureRun
    {
        /// <summary>
        /// xUnit builds this once for KpiProcedureTests. Recreate has to come first, so that the
        /// program installs the procedures on a database made from the baseline, which every test
        /// in the class then reuses.
        /// </summary>
        public KpiProcedureRun()
        {
            Db.Recreate(withBaseline: true);
            MigrationProgram.RunSucceeding();
        }
    }

    /// <summary>
    /// The KPI procedures that the migrations install, called as the application calls them, each
    /// test on an organisation of its own with KPIs for 2026.
    /// </summary>
    public class KpiProcedureTests : IClassFixture<KpiProcedureRun>
    {
        /// <summary>
        /// Falls inside the 2026 period that both builders give their KPIs, so a task dated here
        /// counts unless a test arranges otherwise.
        /// </summary>
        private static readonly DateTime March = new(2026, 3, 1);

        /// <summary>
        /// Ids of one organisation's plant KPI. Sites is in the order its site_kpis rows were
        /// inserted, which is also the order in which Call returns them.
        /// </summary>
        private sealed record PlantKpi(long Organisation, long Lookup, long Config, long[] Sites)
        {
            public (long Number, long Rating)[] Call(string procedure)
            {
                // The plant procedures take the config as the third argument and NULL as the
                // fourth; the employee procedures below swap the two.
                Db.Execute($"CALL {procedure}(@org, @lookup, @config, NULL)", ("@org", Organisation), ("@lookup", Lookup), ("@config", Config));
                // Ordering by id gives one tuple per site in Sites order, so element 0 of the
                // result belongs to Sites[0].
                return Db.Rows("SELECT achieved_number, achieved_rating FROM site_kpis WHERE plant_kpi_master_config_id = @config ORDER BY id", ("@config", Config))
                    .Select(row => (Convert.ToInt64(row[0]), Convert.ToInt64(row[1]))).ToArray();
            }

            /// <summary>
            /// Adds count identical tasks for one site, each created and due at createdOn; a count
            /// of 0 adds none.
            /// </summary>
            public void Tasks(long site, int count, DateTime createdOn)
            {
                for (var i = 0; i < count; i++)
                    Db.Insert("tasks", new { organisation_id = Organisation, site_id = site, task_title = "Task", due_date = createdOn, priority = 1, created_on = createdOn });
            }
        }

        /// <summary>
        /// Ids of one user's employee KPI. Closed and Open are this organisation's task_statuses
        /// ids, and Master is needed only to read user_kpi_rating.
        /// </summary>
        private sealed record EmployeeKpi(long Organisation, long User, long Master, long Lookup, long Config, long Closed, long Open)
        {
            public (long Number, decimal Rating) Call(string procedure)
            {
                Db.Execute($"CALL {procedure}(@org, @lookup, NULL, @config)", ("@org", Organisation), ("@lookup", Lookup), ("@config", Config));
                // Single throws unless exactly one user_kpis row exists for the config;
                // NewEmployeeKpi inserts exactly one.
                var row = Db.Rows("SELECT achieved_number, achieved_rating FROM user_kpis WHERE user_kpi_master_config_id = @config", ("@config", Config)).Single();
                return (Convert.ToInt64(row[0]), Convert.ToDecimal(row[1]));
            }

            /// <summary>
            /// The task gets no site and is linked to the user only through task_assignees; closed
            /// chooses between the two status ids.
            /// </summary>
            public void AssignedTask(bool closed, DateTime createdOn)
            {
                var task = Db.Insert("tasks", new { organisation_id = Organisation, task_title = "Task", due_date = createdOn, priority = 1, task_status = closed ? Closed : Open, created_on = createdOn });
                Db.Insert("task_assignees", new { task_id = task, user_id = User });
            }
        }

        /// <summary>Two sites, each with a KPI for 2026 rated 0 to 5 at 0 to 5.</summary>
        private static PlantKpi NewPlantKpi(string unit)
        {
            var organisation = Db.Insert("organisations", new { organisation_name = "Plant KPIs" });
            // The two incident_locations rows act as the sites, and their ids become
            // PlantKpi.Sites.
            var sites = new[] { "Plant 1", "Plant 2" }.Select(name => Db.Insert("incident_locations", new { name, organisation_id = organisation })).ToArray();
            var master = Db.Insert("plant_kpi_master", new { organisation_id = organisation, master_uid = $"PKM-{organisation}", status = 1 });
            var lookup = Db.Insert("plant_kpi_master_lookup", new { organisation_id = organisation, description = "KPI", unit, status = 1 });
            // Thresholds 0 to 5 give each rating the same value as its number, which is why the
            // tests expect a count of 3 to rate 3.
            var config = Db.Insert("plant_kpi_master_config", new
            {
                organisation_id = organisation, plant_kpi_master_id = master, plant_kpi_master_lookup_id = lookup, unit,
                rating_0 = 0, rating_1 = 1, rating_2 = 2, rating_3 = 3, rating_4 = 4, rating_5 = 5, status = 1,
            });
            // Each site gets its own site_kpis row on the same config, covering all of 2026.
            foreach (var site in sites)
                Db.Insert("site_kpis", new
                {
                    site_id = site, organisation_id = organisation, plant_kpi_master_config_id = config, plant_kpi_master_lookup_id = lookup,
                    start_date = new DateTime(2026, 1, 1), end_date = new DateTime(2026, 12, 31), created_by = 1, modified_by = 1, status = 1,
                });
            return new PlantKpi(organisation, lookup, config, sites);
        }

        /// <summary>A user with a KPI for 2026 that expects <paramref name="expected"/>.</summary>
        private static EmployeeKpi NewEmployeeKpi(string unit, int expected)
        {
            var organisation = Db.Insert("organisations", new { organisation_name = "Employee KPIs" });
            var user = Db.Insert("users", new { first_name = "Asha" });
            var master = Db.Insert("user_kpi_master", new { organisation_id = organisation, master_uid = $"UKM-{organisation}", status = 1 });
            var lookup = Db.Insert("user_kpi_master_lookup", new { organisation_id = organisation, description = "Tasks", unit, expected_number = expected, status = 1 });
            var config = Db.Insert("user_kpi_master_config", new { organisation_id = organisation, user_kpi_master_id = master, user_kpi_master_lookup_id = lookup, expected_number = expected, unit, status = 1 });
            // This single user_kpis row for 2026 is the row that EmployeeKpi.Call reads back.
            Db.Insert("user_kpis", new
            {
                user_id = user, organisation_id = organisation, user_kpi_master_config_id = config, user_kpi_master_lookup_id = lookup,
                expected_numbers = expected, start_date = new DateTime(2026, 1, 1), end_date = new DateTime(2026, 12, 31),
            });
            // Statuses are created per organisation, so one test's tasks never share a status id
            // with another test's.
            var closed = Db.Insert("task_statuses", new { organisation_id = organisation, name = "Closed" });
            var open = Db.Insert("task_statuses", new { organisation_id = organisation, name = "Open" });
            return new EmployeeKpi(organisation, user, master, lookup, config, closed, open);
        }

        [Fact]
        public void PlantTasksCountsAndRatesEachSitesTasksOfItsPeriod()
        {
            var kpi = NewPlantKpi("Number");
            kpi.Tasks(kpi.Sites[0], 2, March);
            // This task at 18:00 on 31 December counts, so the period includes all of its last
            // day; the task on 31 December 2025 below does not count.
            kpi.Tasks(kpi.Sites[0], 1, new DateTime(2026, 12, 31, 18, 0, 0));
            kpi.Tasks(kpi.Sites[0], 1, new DateTime(2025, 12, 31));
            kpi.Tasks(kpi.Sites[1], 1, March);

            // Sites[0] has 3 tasks inside 2026 (2 in March and 1 on 31 December) and Sites[1] has
            // 1, and with the 0-to-5 thresholds they rate 3 and 1.
            Assert.Equal(new[] { (3L, 3L), (1L, 1L) }, kpi.Call("sp_plantkpi_tasks"));
        }

        [Fact]
        public void EmployeeTasksCountsTheUsersClosedTasksAndRatingRollsThemUp()
        {
            var kpi = NewEmployeeKpi("Number", expected: 4);
            kpi.AssignedTask(closed: true, March);
            kpi.AssignedTask(closed: true, March);
            kpi.AssignedTask(closed: false, March);

            // Two of the three assigned tasks are closed, so the number is 2. A rating of 2.5 fits
            // 2 of the expected 4 scaled to 5 (2 / 4 × 5).
            Assert.Equal((2L, 2.5m), kpi.Call("sp_employeekpi_tasks"));
            // The roll-up takes only the organisation and is read back by user and master; with a
            // single KPI it keeps that KPI's 2.5.
            Db.Execute("CALL sp_employeekpi_rating(@org)", ("@org", kpi.Organisation));
            Assert.Equal(2.5m, Convert.ToDecimal(Db.Scalar(
                "SELECT rating FROM user_kpi_rating WHERE user_id = @user AND user_kpi_master_id = @master", ("@user", kpi.User), ("@master", kpi.Master))));
        }

        [Fact]
        public void HodDepartmentCountsATaskOnceHoweverManyOfTheDepartmentAreAssigned()
        {
            var kpi = NewEmployeeKpi("Number", expected: 4);
            // The user gets the HOD role, a site through incident_sites and a department shared
            // with a colleague. One closed task on that site is assigned to both of them.
            var hod = Db.Insert("acm_roles", new { name = "HOD" });
            Db.Insert("user_acm_role", new { user_id = kpi.User, org_id = kpi.Organisation, acm_role_id = hod });
            var department = Db.Insert("departments", new { organisation_id = kpi.Organisation, name = "Maintenance" });
            var colleague = Db.Insert("users", new { first_name = "Ravi" });
            var site = Db.Insert("incident_locations", new { name = "Plant", organisation_id = kpi.Organisation });
            Db.Insert("incident_sites", new { user_id = kpi.User, incident_location_id = site });
            var task = Db.Insert("tasks", new { organisation_id = kpi.Organisation, site_id = site, task_title = "Task", due_date = March, priority = 1, task_status = kpi.Closed, created_on = March });
            foreach (var user in new[] { kpi.User, colleague })
            {
                Db.Insert("user_departments", new { user_id = user, department_id = department, organisation_id = kpi.Organisation });
                Db.Insert("task_assignees", new { task_id = task, user_id = user });
            }

            // The two assignees from the same department still count as one task, and 1 of the
            // expected 4 on a 5-point scale gives 1.25.
            Assert.Equal((1L, 1.25m), kpi.Call("sp_employeekpi_tasks_hod_department"));
        }

        // The rules that the procedures share.

        [Fact]
        public void SiteWithoutTheCategoryGetsZeroAndTheNextSiteIsStillRated()
        {
            var kpi = NewPlantKpi("Number");
            // The Injury category is linked only to Sites[1], and the one incident with its check
            // is recorded there as well.
            var injury = Db.Insert("incident_management_incident_categories", new { category_name = "Injury", organisation_id = kpi.Organisation, created_by = 1, status = 1 });
            Db.Insert("incident_management_incident_category_sites", new { category_id = injury, site_id = kpi.Sites[1], created_by = 1, status = 1 });
            var incident = Db.Insert("incident_management_incidents", new
            {
                incident_date_time = March, site_id = kpi.Sites[1], uid = "IM-1", category_id = injury, incident_description = "Cut",
                organisation_id = kpi.Organisation, reported_by = 1, status_id = 1, created_by = 1, created_on = March, status = 1,
            });
            Db.Insert("incident_management_incident_checks", new
            {
                incident_management_incident_id = incident, checks = "[{\"Check\": \"Treatment Of Injury\", \"Value\": 1}]", created_by = 1, created_on = March, status = 1,
            });

            // Sites[0] has no link to the category and gets (0, 0), yet the procedure still goes
            // on to rate Sites[1] at 1 for its single incident.
            Assert.Equal(new[] { (0L, 0L), (1L, 1L) }, kpi.Call("sp_plantkpi_incident_management_fac"));
        }

        [Fact]
        public void BinaryUnitGivesFiveOnlyToASiteThatReachesTheTopThreshold()
        {
            var kpi = NewPlantKpi("Binary");
            kpi.Tasks(kpi.Sites[0], 5, March);
            kpi.Tasks(kpi.Sites[1], 4, March);

            // In the Binary unit, 5 tasks reach rating_5 and rate 5, while 4 tasks reach rating_4
            // yet still rate 0.
            Assert.Equal(new[] { (5L, 5L), (4L, 0L) }, kpi.Call("sp_plantkpi_tasks"));
        }

        [Fact]
        public void PercentageUnitRatesTheShareOfTheUsersTasksThatAreClosed()
        {
            var kpi = NewEmployeeKpi("Percentage", expected: 100);
            kpi.AssignedTask(closed: true, March);
            kpi.AssignedTask(closed: true, March);
            kpi.AssignedTask(closed: false, March);

            // Two closed tasks out of three is 66.7%, stored as 67. Against the expected 100 on a
            // 5-point scale that gives 3.35 (67 / 100 × 5).
            Assert.Equal((67L, 3.35m), kpi.Call("sp_employeekpi_tasks"));
        }
    }
}
