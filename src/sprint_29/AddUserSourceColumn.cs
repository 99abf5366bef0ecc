/*
 * Adds a nullable ENUM column, user_creation_source, to user_organisation, with an index for
 * filtering on it; existing rows get NULL. Down drops the index before the column it covers.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_29
{
    [Migration(251111162010)]
    public class AddUserSourceColumn : Migration
    {
        public override void Up()
        {
            // Depending on the server's SQL mode, a value outside the four labels is rejected or
            // stored as an empty string.
            Alter.Table("user_organisation")
                .AddColumn("user_creation_source")
                .AsCustom("ENUM('WebPortal', 'PWARegistration', 'HealthModule', 'System')")
                .Nullable();

            Create.Index("idx_user_organisation_user_creation_source")
                  .OnTable("user_organisation")
                  .OnColumn("user_creation_source");
        }

        public override void Down()
        {
            Delete.Index("idx_user_organisation_user_creation_source")
                  .OnTable("user_organisation");

            Delete.Column("user_creation_source")
                  .FromTable("user_organisation");
        }
    }
}
