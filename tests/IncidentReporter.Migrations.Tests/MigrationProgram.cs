using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FluentMigrator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IncidentReporter.Migrations.Tests
{
    public sealed record RunResult(int ExitCode, string Output, string Error);

    /// <summary>Runs the built migration program as a user does, in its own process.</summary>
    internal static class MigrationProgram
    {
        private static readonly string ProgramPath =
            Path.Combine(AppContext.BaseDirectory, "IncidentReporter.Migrations.dll");

        /// <summary>The version of every [Migration] class in the program's build, ascending.</summary>
        public static readonly IReadOnlyList<long> Versions = typeof(CustomVersionTableMetaData).Assembly
            .GetTypes()
            .Where(type => !type.IsAbstract)
            .SelectMany(type => type.GetCustomAttributes(typeof(MigrationAttribute), false).Cast<MigrationAttribute>())
            .Select(attribute => attribute.Version)
            .OrderBy(version => version)
            .ToList();

        public static RunResult Run()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(ProgramPath);
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return new RunResult(process.ExitCode, output, error.Result);
        }

        public static RunResult RunSucceeding()
        {
            var result = Run();
            Assert.True(result.ExitCode == 0, result.Error + result.Output[Math.Max(0, result.Output.Length - 3000)..]);
            return result;
        }

        public static List<long> AppliedVersions() =>
            Db.Rows("SELECT Version FROM Version_Info ORDER BY Version").Select(row => Convert.ToInt64(row[0])).ToList();

        public static long VersionOf<TMigration>() =>
            ((MigrationAttribute)Attribute.GetCustomAttribute(typeof(TMigration), typeof(MigrationAttribute))).Version;

        /// <summary>
        /// A new telmevo_staging from the baseline on which the program has applied every migration
        /// before <paramref name="version"/>: the versions from it on are recorded as applied first,
        /// so the run passes them. <see cref="MarkPending"/> then hands them back to the next run.
        /// </summary>
        public static void MigrateToJustBefore(long version)
        {
            Db.Recreate(withBaseline: true);
            Db.Execute("CREATE TABLE Version_Info (Version BIGINT NOT NULL, Applied_On DATETIME NULL, Description VARCHAR(1024) NULL, UNIQUE KEY UC_Version (Version))");
            foreach (var later in VersionsFrom(version))
                Db.Execute("INSERT INTO Version_Info (Version) VALUES (@version)", ("@version", later));
            RunSucceeding();
        }

        /// <summary>Takes versions out of Version_Info, so the next run applies them.</summary>
        public static void MarkPending(params long[] versions)
        {
            foreach (var version in versions)
                Db.Execute("DELETE FROM Version_Info WHERE Version = @version", ("@version", version));
        }

        public static long[] VersionsFrom(long version) => Versions.Where(v => v >= version).ToArray();
    }
}
