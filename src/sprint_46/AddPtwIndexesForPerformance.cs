using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260605100000)]
    public class AddPtwIndexesForPerformance : Migration
    {
        /// <summary>
        /// Equality columns come first and the range column ptw_start_date comes last. This lets
        /// the date range be scanned once organisation and status match. Reordering would lose
        /// that.
        /// </summary>
        public override void Up()
        {
            // Covers: WHERE organisation_id = X AND status = Y AND ptw_start_date >= A AND ptw_start_date <= B
            // Also covers the organisation_id-only branch via leftmost prefix rule (idx prefix scan)
            Create.Index("idx_ptw_org_status_dates")
                .OnTable("permit_to_work")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("status").Ascending()
                .OnColumn("ptw_start_date").Ascending();

            // Covers: WHERE ptw_history_id = X  (used in nested subquery in both query paths)
            // Primary key is (id, ptw_history_id) — ptw_history_id is NOT a leading column there
            Create.Index("idx_ptw_comment_attachments_history")
                .OnTable("ptw_comment_attachments")
                .OnColumn("ptw_history_id").Ascending();

            // Covers: WHERE ptw_id = X AND created_on >= A AND created_on <= B
            Create.Index("idx_ptw_validations_ptw_created")
                .OnTable("ptw_validations")
                .OnColumn("ptw_id").Ascending()
                .OnColumn("created_on").Ascending();

            // Covers: WHERE permit_to_work_id = X AND status = Y
            Create.Index("idx_ptw_job_types_permit_status")
                .OnTable("permit_to_work_job_types")
                .OnColumn("permit_to_work_id").Ascending()
                .OnColumn("status").Ascending();
        }

        /// <summary>
        /// Each drop names its table because MySQL index names are scoped per table.
        /// </summary>
        public override void Down()
        {
            Delete.Index("idx_ptw_org_status_dates").OnTable("permit_to_work");
            Delete.Index("idx_ptw_comment_attachments_history").OnTable("ptw_comment_attachments");
            Delete.Index("idx_ptw_validations_ptw_created").OnTable("ptw_validations");
            Delete.Index("idx_ptw_job_types_permit_status").OnTable("permit_to_work_job_types");
        }
    }
}
