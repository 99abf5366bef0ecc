/*
 * Adds a Departments entry to acm_modules and removes it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250703121213)]
    public class InsertDepartmentsModules : Migration
    {
        public override void Up()
        {
            // The insert does not check for an existing Departments row.
            Execute.Sql(@"
            INSERT INTO `acm_modules` (`name`, `description`, `status`) 
            VALUES 
                ('Departments', 'Module for managing department configuration and associations', 1);
        ");
        }

        public override void Down()
        {
            // Rows are matched by name, and any app-Departments rows are removed too, even though
            // Up never inserts them.
            Execute.Sql(@"
            DELETE FROM `acm_modules` 
            WHERE `name` IN ('Departments', 'app-Departments');
        ");
        }
    }
}
