/*
 * Registers a Safety Kaizen module. It adds two active acm_modules rows, a plain one and an 'app-'
 * prefixed one, plus one organisation_modules entry that is visible and not mandatory. Down
 * removes these rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251013113001)]
    public class InsertSafetyKaizenModules : Migration
    {
        public override void Up()
        {
            // Insert into acm_modules
            Execute.Sql(@"
                INSERT INTO `acm_modules` (`name`, `description`, `status`) 
                VALUES 
                    ('Safety Kaizen', 'Safety Kaizen', 1),
                    ('app-Safety Kaizen', 'App Module for Safety Kaizen', 1);
            ");

            // Insert into organisation_modules
            Execute.Sql(@"
                INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
                VALUES 
                    ('Safety Kaizen', 0, 1);
            ");
        }

        /// <summary>
        /// Both deletes match on name only, so any other row with the same name is removed as well,
        /// including one that existed before Up.
        /// </summary>
        public override void Down()
        {
            // Rollback insertion into acm_modules
            Execute.Sql(@"
                DELETE FROM `acm_modules`
                WHERE `name` IN ('Safety Kaizen', 'app-Safety Kaizen');
            ");

            // Rollback insertion into organisation_modules
            Execute.Sql(@"
                DELETE FROM `organisation_modules`
                WHERE `modules` = 'Safety Kaizen';
            ");
        }
    }
}
