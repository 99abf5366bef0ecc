/*
 * Adds a nullable checkup_date datetime column to user_periodic_health_checkup and an index
 * idx_checkup_date on it. Down removes both, index first. Existing rows hold NULL in the new
 * column because no default is set.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260122100000)]
    public class AddCheckupDateToPeriodicHealthCheckup : Migration
    {
        private const string UserPeriodicHealthCheckupTable = "user_periodic_health_checkup";
        private const string ColumnCheckupDate = "checkup_date";
        private const string IndexCheckupDate = "idx_checkup_date";

        public override void Up()
        {
            // Add column, allow NULL for backward compatibility (existing records)
            Alter.Table(UserPeriodicHealthCheckupTable)
                .AddColumn(ColumnCheckupDate).AsDateTime().Nullable();

            // Add index for query optimization
            Create.Index(IndexCheckupDate)
                .OnTable(UserPeriodicHealthCheckupTable)
                .OnColumn(ColumnCheckupDate);
        }

        /// <summary>
        /// Each removal checks for itself, so Down still completes after an Up that added the
        /// column but stopped before creating the index.
        /// </summary>
        public override void Down()
        {
            // Safe rollback check: only delete if exists
            if (Schema.Table(UserPeriodicHealthCheckupTable).Index(IndexCheckupDate).Exists())
            {
                Delete.Index(IndexCheckupDate).OnTable(UserPeriodicHealthCheckupTable);
            }

            if (Schema.Table(UserPeriodicHealthCheckupTable).Column(ColumnCheckupDate).Exists())
            {
                Delete.Column(ColumnCheckupDate).FromTable(UserPeriodicHealthCheckupTable);
            }
        }
    }
}
