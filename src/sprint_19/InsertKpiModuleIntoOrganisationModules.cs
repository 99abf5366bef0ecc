using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Migration to insert 'KPI' module into organisation_modules table
    /// This module is not visible by default as it is accessed and used through other modules' interfaces.
    /// </summary>
    [Migration(250730120102)]
    public class InsertKpiModuleIntoOrganisationModules : Migration
    {
        /// <summary>
        /// Applies the migration - Inserts 'KPI' module into organisation_modules table.
        /// </summary>
        public override void Up()
        {
            // With is_mandatory 0 and is_visible 0, the module is optional and is not listed on
            // its own.
            Execute.Sql(@"
            INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
            VALUES 
                ('KPI', 0, 0);
        ");
        }

        /// <summary>
        /// Reverts the migration - Deletes 'KPI' module from organisation_modules table.
        /// </summary>
        public override void Down()
        {
            // This deletes every row named 'KPI', including any with that name that this migration
            // did not insert.
            Execute.Sql(@"
            DELETE FROM `organisation_modules` 
            WHERE `modules` = 'KPI';
        ");
        }
    }
}
