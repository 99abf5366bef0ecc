using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Migration to insert 'Incident Management' module and app into database
    /// </summary>
    [Migration(250730121500)]
    public class InsertIncidentManagementModule : Migration
    {
        /// <summary>
        /// Applies the migration - Inserts 'Incident Management' module along with an application and product details.
        /// </summary>
        public override void Up()
        {
            // Both rows are created with status 1. The 'app-' entry is a separate record for the
            // app interface, so each can be removed by name.
            Execute.Sql(@"
                INSERT INTO `acm_modules` (`name`, `description`, `status`) 
                VALUES 
                    ('Incident Management', 'Module for managing Incident records', 1),
                    ('app-Incident Management', 'App interface for managing and viewing Incident-related data and reports', 1);
        ");

            // Like KPI, this module is registered as optional and hidden in organisation_modules.
            Execute.Sql(@"
                INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
                VALUES 
                    ('Incident Management', 0, 0);
        ");
        }
        /// <summary>
        /// Reverts the migration - Deletes 'Incident Management' module and app from database
        /// </summary>
        public override void Down()
        {
            // Rollback matches rows by name, so any other acm_modules rows with either name are
            // also removed.
            Execute.Sql(@"
                DELETE FROM `acm_modules` 
                WHERE `name` IN ('Incident Management', 'app-Incident Management');
        ");

            Execute.Sql(@"
                DELETE FROM `organisation_modules` 
                WHERE `modules` = 'Incident Management';
        ");
        }
    }
}
