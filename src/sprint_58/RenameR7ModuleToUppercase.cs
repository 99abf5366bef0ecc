/*
 * Changes the R7 module names to upper case. Up renames 'r7' to 'R7' and 'app-r7' to 'app-R7' in
 * acm_modules.name and organisation_modules.modules, and Down renames them back. An UPDATE that
 * matches no rows changes nothing, so neither direction fails on data it has already converted.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_58
{
    /// <summary>
    /// This version is higher than AddR7Module's 260916120500, so the lowercase rows exist before
    /// this migration renames them.
    /// </summary>
    [Migration(260918100000)]
    public class RenameR7ModuleToUppercase : Migration
    {
        /// <summary>
        /// AddR7Module links only 'r7' into organisation_modules, so step 4 changes only 'app-r7'
        /// rows that were added there some other way.
        /// </summary>
        public override void Up()
        {
            // 1. Update acm_modules
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'R7'
            WHERE name = 'r7';
        ");

            // 2. Update acm_modules for app-R7
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'app-R7'
            WHERE name = 'app-r7';
        ");

            // 3. Update organisation_modules
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'R7'
            WHERE modules = 'r7';
        ");

            // 4. Update organisation_modules for app-R7
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'app-R7'
            WHERE modules = 'app-r7';
        ");
        }

        /// <summary>
        /// Rollback runs in descending version order, so this restores the lowercase names before
        /// AddR7Module.Down deletes 'r7' and 'app-r7' by name.
        /// </summary>
        public override void Down()
        {
            // Revert acm_modules
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'r7'
            WHERE name = 'R7';
        ");

            // Revert acm_modules for app-R7
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'app-r7'
            WHERE name = 'app-R7';
        ");

            // Revert organisation_modules
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'r7'
            WHERE modules = 'R7';
        ");

            // Revert organisation_modules for app-R7
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'app-r7'
            WHERE modules = 'app-R7';
        ");
        }
    }
}
