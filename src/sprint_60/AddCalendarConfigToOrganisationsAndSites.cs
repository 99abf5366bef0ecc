/*
 * Adds a nullable LONGTEXT calendar_config column to two tables on Up and removes it on Down. Each
 * step checks for the column first, so a rerun, or a database where one table already has or lacks
 * the column, skips that table instead of failing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_60
{
    /// <summary>
    /// Adds a calendar configuration to organisations and incident_locations as
    /// nullable LONGTEXT columns.
    /// </summary>
    [Migration(260923120000)]
    public class AddCalendarConfigToOrganisationsAndSites : Migration
    {
        private const string OrganisationsTable = "organisations";
        private const string IncidentLocationsTable = "incident_locations";
        private const string CalendarConfigColumn = "calendar_config";

        public override void Up()
        {
            // Each table is checked on its own, so if only one table already has the column, the
            // other still gets it.
            if (!Schema.Table(OrganisationsTable).Column(CalendarConfigColumn).Exists())
            {
                Alter.Table(OrganisationsTable)
                    .AddColumn(CalendarConfigColumn).AsCustom("LONGTEXT").Nullable();
            }

            if (!Schema.Table(IncidentLocationsTable).Column(CalendarConfigColumn).Exists())
            {
                Alter.Table(IncidentLocationsTable)
                    .AddColumn(CalendarConfigColumn).AsCustom("LONGTEXT").Nullable();
            }
        }

        public override void Down()
        {
            // Down removes the columns in the reverse order of Up and skips any table whose column
            // is already gone.
            if (Schema.Table(IncidentLocationsTable).Column(CalendarConfigColumn).Exists())
            {
                Delete.Column(CalendarConfigColumn).FromTable(IncidentLocationsTable);
            }

            if (Schema.Table(OrganisationsTable).Column(CalendarConfigColumn).Exists())
            {
                Delete.Column(CalendarConfigColumn).FromTable(OrganisationsTable);
            }
        }
    }
}
