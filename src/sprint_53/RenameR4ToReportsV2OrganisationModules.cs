/*
 * Changes the organisation_modules.modules value 'r4' to 'Reports V2', and back again on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    [Migration(260805175700)]
    public class RenameR4ToReportsV2OrganisationModules : Migration
    {
        /// <summary>
        /// The match is on the whole column value, so a value that contains r4 alongside other text
        /// is not changed.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Reports V2'
            WHERE modules = 'r4';
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'r4'
            WHERE modules = 'Reports V2';
        ");
        }
    }
}
