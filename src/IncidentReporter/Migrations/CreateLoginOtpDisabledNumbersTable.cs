/*
 * Defines the login_otp_disabled_numbers table, created on upgrade and dropped whole on rollback,
 * so any stored rows are lost when reverted.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations
{
    /// <summary>
    /// Creates login_otp_disabled_numbers table to store mobile numbers (with country code) that are blocked.
    /// </summary>
    [Migration(251121141516)]
    public class CreateLoginOtpDisabledNumbersTable : Migration
    {
        public override void Up()
        {
            // Only id and status get values automatically, so inserts must supply mobile_number,
            // country_code and created_on, with status starting at 1 when omitted; nothing in the
            // schema stops the same number being stored twice.
            Create.Table("login_otp_disabled_numbers")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("mobile_number").AsString(20).NotNullable()
                .WithColumn("country_code").AsString(10).NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
            ;
        }

        public override void Down()
        {
            Delete.Table("login_otp_disabled_numbers");
        }
    }
}
