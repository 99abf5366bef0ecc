/*
 * Checks the migration that renames the training v2 tables, columns and module names to quality
 * and environment management. TrainingV2RenameRun stops just before that migration, inserts a
 * course with one checks row, and gives the register table a column that already carries its
 * future name. It then reruns the migration and records the renamed rows, every column in the
 * database and all module names, which the facts only read.
 */
using System.Collections.Generic;
using System.Linq;
using IncidentReporter.Migrations.Migrations.sprint_45;
using Xunit;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>
    /// A training course with its checks put in just before the rename's version, and on the
    /// training register table a column that takes a new name already. The name columns were
    /// dropped by an earlier migration. Then the program's run of the rename.
    /// </summary>
    public sealed class TrainingV2RenameRun
    {
        public RunResult Run { get; }
        /// <summary>
        /// Read from quality_management_v2, the course table's new name, which is expected to still
        /// hold TC-1.
        /// </summary>
        public List<object[]> Courses { get; }
        public List<object[]> CourseChecks { get; }
        /// <summary>
        /// Every column of the current database as table.column, so renamed and left-over columns
        /// can be looked up by name.
        /// </summary>
        public List<string> Columns { get; }
        /// <summary>
        /// Names from acm_modules and organisation_modules in one list, so an old name left in
        /// either table is caught.
        /// </summary>
        public List<string> ModuleNames { get; }

        public TrainingV2RenameRun()
        {
            var rename = MigrationProgram.VersionOf<RenameTrainingV2ModulesToManagementModules>();
            MigrationProgram.MigrateToJustBefore(rename);

            var course = Db.Insert("training_course_v2", new
            {
                uid = "TC-1", organisation_id = 387, site_id = 1, category_id = 1, course_state = "Open", course_state_type_id = 2, created_by = 1, modified_by = 1,
            });
            // A checks row pointing at the course, used to see that the link survives the rename.
            Db.Insert("training_course_checks_v2", new { course_id = course, organisation_id = 387, checks = "[]", created_by = 1, modified_by = 1 });
            // With environment_management_state already present, training_register_state cannot
            // take that name and is expected to stay as it is.
            Db.Execute("ALTER TABLE training_register_v2 ADD COLUMN environment_management_state VARCHAR(500) NULL");

            MigrationProgram.MarkPending(rename);
            Run = MigrationProgram.Run();
            Courses = Db.Rows("SELECT uid, quality_management_state, quality_management_state_type_id FROM quality_management_v2");
            // Joins on quality_management_id, so a match shows that the checks table's course
            // column was renamed and still points at TC-1.
            CourseChecks = Db.Rows("SELECT c.uid FROM quality_management_checks_v2 k JOIN quality_management_v2 c ON c.id = k.quality_management_id");
            Columns = Db.Rows("SELECT CONCAT(table_name, '.', column_name) FROM information_schema.columns WHERE table_schema = DATABASE()")
                .Select(row => (string)row[0]).ToList();
            ModuleNames = Db.Rows("SELECT name FROM acm_modules UNION ALL SELECT modules FROM organisation_modules").Select(row => (string)row[0]).ToList();
        }
    }

    public class TrainingV2RenameTests : IClassFixture<TrainingV2RenameRun>
    {
        private readonly TrainingV2RenameRun run;

        public TrainingV2RenameTests(TrainingV2RenameRun run) => this.run = run;

        [Fact]
        public void TrainingV2TablesColumnsAndModulesBecomeManagementModules()
        {
            Assert.True(run.Run.ExitCode == 0, run.Run.Error);
            var course = Assert.Single(run.Courses);
            // The type id is expected as 2u because the reader returns that column as an unsigned
            // 32-bit value.
            Assert.Equal(new object[] { "TC-1", "Open", 2u }, course);
            Assert.Equal(new object[] { "TC-1" }, Assert.Single(run.CourseChecks));
            Assert.Contains("Quality Management", run.ModuleNames);
            Assert.Contains("app-Environment Management", run.ModuleNames);
            Assert.DoesNotContain(run.ModuleNames, name => name.Contains("Training Courses V2") || name.Contains("Training Register V2"));
        }

        [Fact]
        public void ColumnIsRenamedOnlyWhileTheOldNameExistsAndTheNewOneDoesNot()
        {
            Assert.Contains("environment_management_v2.environment_management_state_type_id", run.Columns);
            // Kept under its old name because its new name was already taken.
            Assert.Contains("environment_management_v2.training_register_state", run.Columns);
            Assert.Contains("environment_management_v2.environment_management_state", run.Columns);
            // No _name column may appear, for either renamed table.
            Assert.DoesNotContain("environment_management_v2.environment_management_name", run.Columns);
            Assert.DoesNotContain("quality_management_v2.quality_management_name", run.Columns);
        }
    }
}
