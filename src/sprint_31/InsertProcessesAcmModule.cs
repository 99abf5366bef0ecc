/*
 * Registers a Processes module as two active acm_modules rows (status 1), one for the module and
 * one for its app interface, plus one organisation_modules row that is optional and visible. Down
 * deletes these rows by name, starting with organisation_modules.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_31
{
    [Migration(251126180801)]
    public class InsertProcessesAcmModule : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            INSERT INTO `acm_modules` (`name`, `description`, `status`) 
            VALUES 
                ('Processes', 'Module for Processes', 1),
                ('app-Processes', 'App interface for Processes', 1);
        ");

            Execute.Sql(@"
            INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
            VALUES 
                ('Processes', 0, 1);
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM `organisation_modules` 
            WHERE `modules` = 'Processes';
        ");

            Execute.Sql(@"
            DELETE FROM `acm_modules` 
            WHERE `name` IN ('Processes', 'app-Processes');
        ");
        }
    }
}
