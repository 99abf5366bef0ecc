/*
 * Turns consent_status and notification_medium on user_registration_consents into ENUM columns
 * with defaults 'Pending' and 'Email', and Down turns both back into TINYINT(1) columns with
 * default 1.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_18;

[Migration(250722181002)]
public class ModifyUserRegistrationTable : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE user_registration_consents
            MODIFY consent_status ENUM('Pending', 'Approved', 'Rejected') NOT NULL DEFAULT 'Pending',
            MODIFY notification_medium ENUM('Email', 'WhatsApp') NOT NULL DEFAULT 'Email';
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE user_registration_consents
            MODIFY consent_status TINYINT(1) NOT NULL DEFAULT 1,
            MODIFY notification_medium TINYINT(1) NOT NULL DEFAULT 1;
        ");
    }
}
