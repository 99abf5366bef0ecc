/*
 * Adds Departments to organisation_modules as neither mandatory nor visible, and deletes it on
 * rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(250703141217)]
    public class _250703141217_InsertDepartmentsIntoOrganisationModules : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
            VALUES 
                ('Departments', 0, 0);
        ");
        }

        public override void Down()
        {
            // Rows are matched on the module name alone, so every Departments row is removed, not
            // only the one Up inserted.
            Execute.Sql(@"
            DELETE FROM `organisation_modules` 
            WHERE `modules` = 'Departments';
        ");
        }
    }
}
