/*
 * Registers two module names in acm_modules and one in organisation_modules using raw SQL, and
 * Down deletes the rows by those same names.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251121122000)]
    public class InsertOsmoVisionModules : Migration
    {
        /// <summary>
        /// Only the listed columns are set. The organisation_modules entry is stored with
        /// is_mandatory 0 and is_visible 1.
        /// </summary>
        public override void Up()
        {
            // Inserting into acm_modules
            Execute.Sql(@"
                INSERT INTO `acm_modules` (`name`, `description`, `status`) 
                VALUES 
                    ('OsmoVision', 'OsmoVision', 1),
                    ('app-OsmoVision', 'App Module for OsmoVision', 1);
            ");

            // Inserting into organisation_modules
            Execute.Sql(@"
                INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
                VALUES 
                    ('OsmoVision', 0, 1);
            ");
        }

        /// <summary>
        /// Down matches on name alone, so it removes every row with these names, including any that
        /// were present before Up ran.
        /// </summary>
        public override void Down()
        {
            // Deleting from acm_modules
            Execute.Sql(@"
                DELETE FROM `acm_modules`
                WHERE `name` IN ('OsmoVision', 'app-OsmoVision');
            ");

            // Deleting from organisation_modules
            Execute.Sql(@"
                DELETE FROM `organisation_modules`
                WHERE `modules` = 'OsmoVision';
            ");
        }
    }
}
