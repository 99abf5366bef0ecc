/*
 * Creates failed_login_attempts, with one row per failed sign-in holding the identifier used, the
 * attempt time, the client IP and an optional blocked_until time. It also adds a composite index
 * on identifier, then IP. Down drops the index and then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250624150300)]
    public class AddFailedLoginAttemptsTable : Migration
    {
        public override void Up()
        {
            // ip_address allows 45 characters, enough for the longest textual IPv6 form, including
            // one with an embedded IPv4 tail.
            Create.Table("failed_login_attempts")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("login_identifier").AsString(255).NotNullable()
                .WithColumn("attempt_time").AsDateTime().NotNullable()
                .WithColumn("ip_address").AsString(45).NotNullable()
                .WithColumn("blocked_until").AsDateTime().Nullable();

            // Create Index idx_login_identifier_ip
            Create.Index("idx_login_identifier_ip")
                .OnTable("failed_login_attempts")
                .OnColumn("login_identifier").Ascending()
                .OnColumn("ip_address").Ascending();
        }

        public override void Down()
        {
            // Drop the index
            Delete.Index("idx_login_identifier_ip").OnTable("failed_login_attempts");

            // Drop the table
            Delete.Table("failed_login_attempts");
        }
    }
}
