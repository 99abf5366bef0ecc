/*
 * Adds a non-null is_gate_otp_verified flag to visitor_management, placed after modified_on, and
 * the default sets it to 0 on every existing row. Down drops the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260810120000)]
    public class AddGateOtpVerifiedToVisitorManagement : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `visitor_management`
            ADD COLUMN `is_gate_otp_verified` TINYINT(1) NOT NULL DEFAULT 0 AFTER `modified_on`;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `visitor_management`
            DROP COLUMN `is_gate_otp_verified`;
        ");
        }
    }
}
