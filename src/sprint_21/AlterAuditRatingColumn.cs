/*
 * Widens audits.audit_rating from a whole number to DECIMAL(12,9), which holds up to three integer
 * digits and nine decimal places, for example 4.125000000. Down converts back to INT, and
 * fractional parts do not survive that.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250901163100)]
    public class AlterAuditRatingColumn : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE audits
            CHANGE COLUMN audit_rating audit_rating DECIMAL(12,9) NULL DEFAULT NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE audits
            CHANGE COLUMN audit_rating audit_rating INT NULL DEFAULT NULL;
        ");
        }
    }
}
