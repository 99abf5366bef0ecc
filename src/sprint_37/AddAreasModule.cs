/*
 * Registers an 'Areas' module by adding one row to acm_modules and a matching row to
 * organisation_modules, linked only by the shared name. Down deletes both by that name and removes
 * the organisation_modules row first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260220131312)]
    public class AddAreasModule : Migration
    {
        public override void Up()
        {
            // Insert into acm_modules
            Execute.Sql(@"
            INSERT INTO `acm_modules` (`name`, `description`, `status`) 
            VALUES 
                ('Areas', 'Module for Processes', 1)
        ");

            // Insert into organisation_modules
            Execute.Sql(@"
            INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
            VALUES 
                ('Areas', 0, 0);
        ");
        }

        /// <summary>
        /// Rows are matched by name, so every row named 'Areas' is removed, including rows that Up
        /// did not insert.
        /// </summary>
        public override void Down()
        {
            // Delete from organisation_modules
            Execute.Sql(@"
            DELETE FROM `organisation_modules` 
            WHERE `modules` = 'Areas';
        ");

            // Delete from acm_modules
            Execute.Sql(@"
            DELETE FROM `acm_modules` 
            WHERE `name` IN ('Areas');
        ");
        }
    }
}
