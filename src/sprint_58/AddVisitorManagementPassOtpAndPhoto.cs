using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58;

/// <summary>
/// Stores the generated visitor pass OTP on visitor records.
///
/// Forward : 260910100000
/// </summary>
[Migration(260910100000)]
public class AddVisitorManagementPassOtpAndPhoto : Migration
{
    /// <summary>
    /// The value is at most 6 characters and may be NULL for visitors without a pass. There is no
    /// existence check, so running Up again fails with a duplicate column error.
    /// </summary>
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE visitor_management
                ADD COLUMN pass_otp VARCHAR(6) NULL;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE visitor_management
                DROP COLUMN pass_otp;
        ");
    }
}
