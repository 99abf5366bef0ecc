using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Creates the batch_attendance_ocr_jobs table to track OCR processing jobs for batch attendance submissions
    /// </summary>
    [Migration(260206140105)]
    public class CreateBatchAttendanceOcrJobsTable : Migration
    {
        /// <summary>
        /// These names are reused in Up; the constraint and indexes are removed with the table in
        /// Down.
        /// </summary>
        private const string TableName = "batch_attendance_ocr_jobs";
        private const string ForeignKeyName = "fk_batch_attendance_ocr_jobs_batch";
        private const string UniqueKeyName = "uk_batch_attendance_ocr_jobs_batch";
        private const string BatchIndexName = "ix_batch_attendance_ocr_jobs_batch_id";

        /// <summary>
        /// The unique constraint on batch_id already creates an index, so BatchIndexName adds a
        /// second index on the same column.
        /// </summary>
        public override void Up()
        {
            // Create batch_attendance_ocr_jobs table
            Create.Table(TableName)
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("batch_id").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(0)
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime);

            // Add foreign key constraint
            Create.ForeignKey(ForeignKeyName)
                .FromTable(TableName).ForeignColumn("batch_id")
                .ToTable("course_batches").PrimaryColumn("id");

            // Add unique constraint on batch_id (one OCR job per batch)
            Create.UniqueConstraint(UniqueKeyName)
                .OnTable(TableName)
                .Column("batch_id");

            // Add index for performance
            Create.Index(BatchIndexName)
                .OnTable(TableName)
                .OnColumn("batch_id").Ascending();
        }

        /// <summary>
        /// Dropping the table also drops its foreign key and indexes, so they need no separate
        /// removal.
        /// </summary>
        public override void Down()
        {
            Delete.Table(TableName);
        }
    }
}
