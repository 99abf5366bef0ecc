/*
 * Adds a nullable column to course_batches that holds a QR code PDF path of up to 500 characters.
 * Down drops the column and any stored paths.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250819140200, TransactionBehavior.Default)]
    public class AddBatchQrPdfColumn : Migration
    {
        public override void Up()
        {
            Alter.Table("course_batches")
                .AddColumn("qr_code_pdf_path").AsString(500).Nullable();
        }

        public override void Down()
        {
            Delete.Column("qr_code_pdf_path").FromTable("course_batches");
        }
    }
}
