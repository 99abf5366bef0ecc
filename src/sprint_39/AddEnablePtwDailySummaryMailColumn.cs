using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    // Title: Sprint_39 Milestone 3 - Add PTW daily summary mail setting
    // Description: Adds enable_ptw_daily_summary_mail column to ptw_organisation_preference.
    // Created By: AI
    // DbChange/Non-DbChange: DbChange
    [Migration(260403100000)]
    public class AddEnablePtwDailySummaryMailColumn: Migration
    {
        private const string PtwOrganisationPreferenceTable = "ptw_organisation_preference";
        private const string EnablePtwDailySummaryMailColumn = "enable_ptw_daily_summary_mail";

        /// <summary>
        /// The column allows null, but new rows default to 0 through WithDefaultValue. Existing
        /// rows may still hold null, so readers should treat null the same as 0.
        /// </summary>
        public override void Up()
        {
            Alter.Table(PtwOrganisationPreferenceTable)
                .AddColumn(EnablePtwDailySummaryMailColumn)
                .AsByte()
                .Nullable()
                .WithDefaultValue(0);
        }

        /// <summary>
        /// Removing the column loses every organisation's saved choice for the daily summary mail.
        /// </summary>
        public override void Down()
        {
            Delete.Column(EnablePtwDailySummaryMailColumn).FromTable(PtwOrganisationPreferenceTable);
        }
    }
}
