/*
 * Registers two modules, IoT Devices and IoT Device Types, by inserting rows into acm_modules and
 * organisation_modules. Down deletes rows carrying those names from both tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250819143100)]
    public class InsertIotDeviceManagementModule : Migration
    {
        public override void Up()
        {
            // Insert into acm_modules
            Execute.Sql(@"
                INSERT INTO `acm_modules` (`name`, `description`, `status`) 
                VALUES 
                    ('IoT Devices', 'Module for managing the IoT devices', 1),
                    ('IoT Device Types', 'Module for manging the IoT device types', 1);
            ");

            // Insert into organisation_modules
            Execute.Sql(@"
                INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
                VALUES 
                    ('IoT Devices', 0, 0),
                    ('IoT Device Types', 0, 0);
            ");
        }

        public override void Down()
        {
            // Remove from acm_modules
            Execute.Sql(@"
                DELETE FROM `acm_modules` 
                WHERE `name` IN ('IoT Devices', 'IoT Device Types');
            ");

            // Remove from organisation_modules
            Execute.Sql(@"
                DELETE FROM `organisation_modules` 
                WHERE `modules` IN ('IoT Devices', 'IoT Device Types');
            ");
        }
    }
}
