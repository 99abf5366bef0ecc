/*
 * Console tool that builds a FluentMigrator runner for MySQL and applies every migration in this
 * assembly that is not yet recorded in the version table. Main creates the services, opens a scope
 * and calls UpdateDatabase, and the process exit code reports the outcome.
 */
using FluentMigrator.Runner;
using FluentMigrator.Runner.VersionTableInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Reflection;

namespace IncidentReporter.Migrations
{
    class Program
    {
        /// <summary>
        /// Returns 0 when all pending migrations ran and -1 when any exception escaped, printing
        /// only the exception message and not its stack trace.
        /// </summary>
        static int Main()
        {
            var serviceProvider = CreateServices();

            using (var scope = serviceProvider.CreateScope())
            {
                try
                {
                    UpdateDatabase(scope.ServiceProvider);
                    Console.WriteLine("Migration executed successfully.");
                    return 0; // ✅ success exit code
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Migration failed: {ex.Message}");
                    return -1; // ✅ failure exit code
                }
            }
        }

        /// <summary>
        /// Migrations are found by scanning this assembly, so any Migration subclass carrying a
        /// Migration attribute here is picked up.
        /// </summary>
        private static IServiceProvider CreateServices()
        {
            return new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(rb =>
                    rb.AddMySql5()
                        .WithGlobalConnectionString("Server=localhost;Port=3307;Database=telmevo_staging;Uid=root;Pwd=<password>;")
                        .ConfigureGlobalProcessorOptions(opt =>
                        {
                            // Quoting identifiers keeps table and column names from clashing with
                            // MySQL reserved words.
                            opt.ProviderSwitches = "QuoteIdentifiers=true";
                        })
                        .WithVersionTable(new CustomVersionTableMetaData())
                        .ScanIn(typeof(Program).Assembly).For.Migrations()
                )
                .AddLogging(lb => lb.AddFluentMigratorConsole())
                .BuildServiceProvider(false);
        }

        private static void UpdateDatabase(IServiceProvider serviceProvider)
        {
            var runner = serviceProvider.GetRequiredService<IMigrationRunner>();
            // Pending migrations run in ascending version order, and versions already recorded are
            // skipped.
            runner.MigrateUp();
        }
    }
    /// <summary>
    /// Renames the version table, its columns and its unique index, and the null schema places the
    /// table in the database named by the connection string.
    /// </summary>
    public class CustomVersionTableMetaData : DefaultVersionTableMetaData
    {
        public override string TableName => "Version_Info";
        public override string SchemaName => null;
        public override string ColumnName => "Version";
        public override string AppliedOnColumnName => "Applied_On";
        public override string DescriptionColumnName => "Description";
        public override string UniqueIndexName => "UC_Version";
    }
}
