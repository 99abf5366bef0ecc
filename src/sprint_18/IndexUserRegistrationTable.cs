/*
 * Adds three single-column indexes to user_registration_consents, on reference_id, consent_status
 * and created_on, so that filtering on each column can use an index. Down drops the same three
 * indexes by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18;

[Migration(250722161002)]
public class IndexUserRegistrationTable : Migration
{
    public override void Up()
    {
        Create.Index("IX_UserRegistrationConsents_ReferenceId")
            .OnTable("user_registration_consents")
            .OnColumn("reference_id").Ascending()
            .WithOptions().NonClustered();

        Create.Index("IX_UserRegistrationConsents_ConsentStatus")
            .OnTable("user_registration_consents")
            .OnColumn("consent_status").Ascending()
            .WithOptions().NonClustered();

        // created_on is indexed in descending order, which matches listing the newest consents
        // first.
        Create.Index("IX_UserRegistrationConsents_CreatedOn")
            .OnTable("user_registration_consents")
            .OnColumn("created_on").Descending()
            .WithOptions().NonClustered();
    }

    public override void Down()
    {
        Delete.Index("IX_UserRegistrationConsents_ReferenceId").OnTable("user_registration_consents");
        Delete.Index("IX_UserRegistrationConsents_ConsentStatus").OnTable("user_registration_consents");
        Delete.Index("IX_UserRegistrationConsents_CreatedOn").OnTable("user_registration_consents");
    }
}
