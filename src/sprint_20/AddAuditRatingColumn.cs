/*
 * Adds a nullable TINYINT audit_rating column to audits, so existing audit rows start with NULL;
 * Down drops that column again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250809125201, TransactionBehavior.Default)]
    public class AddAuditRatingColumn : Migration
    {
        public override void Up()
        {
            Alter.Table("audits")
             .AddColumn("audit_rating").AsCustom("TINYINT").Nullable();
        }

        public override void Down()
        {
            Delete.Column("audit_rating").FromTable("audits");
        }
    }
}
