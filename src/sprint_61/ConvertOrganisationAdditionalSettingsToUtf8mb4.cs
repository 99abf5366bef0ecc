/*
 * Changes organisation_settings.additional_settings to a nullable TEXT column in utf8mb4 with the
 * utf8mb4_unicode_ci collation. The change is one way, since Down throws NotSupportedException and
 * so stops any rollback past this migration.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_61
{
    [Migration(261027120000)]
    public class ConvertOrganisationAdditionalSettingsToUtf8mb4 : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `organisation_settings`
            MODIFY COLUMN `additional_settings` TEXT
                CHARACTER SET utf8mb4
                COLLATE utf8mb4_unicode_ci
                NULL;");
        }

        public override void Down()
        {
            throw new System.NotSupportedException(
                "Cannot safely revert additional_settings to latin1 because it may contain Unicode language names.");
        }
    }
}
