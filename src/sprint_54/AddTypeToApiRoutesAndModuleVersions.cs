/*
 * Adds a type column of ENUM 'Data' or 'Module' to both api_routes and module_versions. The column
 * is non-null with a default of 'Data', so every existing row becomes 'Data'. Each table is
 * altered by its own statement, and Down drops the column from both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260811140000)]
    public class AddTypeToApiRoutesAndModuleVersions : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `api_routes`
            ADD COLUMN `type` ENUM('Data', 'Module') NOT NULL DEFAULT 'Data';
        ");

            Execute.Sql(@"
            ALTER TABLE `module_versions`
            ADD COLUMN `type` ENUM('Data', 'Module') NOT NULL DEFAULT 'Data';
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `api_routes`
            DROP COLUMN `type`;
        ");

            Execute.Sql(@"
            ALTER TABLE `module_versions`
            DROP COLUMN `type`;
        ");
        }
    }
}
