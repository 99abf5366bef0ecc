/*
 * Registers the Employee Recognition module and gives its table a status flag. Up inserts two
 * active acm_modules rows and one optional, visible organisation_modules row, then adds status to
 * employee_recognition. Because status is NOT NULL DEFAULT 1, every existing row gets the value 1.
 * The table is created in AddEmployeeRecognitionTables, whose lower version number makes it run
 * first. Down undoes the steps in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_32
{
    [Migration(251209154000)]
    public class AddAcmModuleUpdateEmployeeRecognition : Migration
    {
        public override void Up()
        {
            // 1. Insert into acm_modules
            Execute.Sql(@"
        INSERT INTO `acm_modules` 
            (`name`, `description`, `status`) 
        VALUES 
            ('Employee Recognition', 
             'Module for managing Employee Recognition', 
             1),
            ('app-Employee Recognition', 
             'App interface for managing Employee Recognition', 
             1);
    ");

            // 2. Insert into organisation_modules
            Execute.Sql(@"
        INSERT INTO `organisation_modules` 
            (`modules`, `is_mandatory`, `is_visible`) 
        VALUES 
            ('Employee Recognition', 0, 1);
    ");

            // 3. Add 'status' column to 'employee_recognition'
            Execute.Sql(@"
        ALTER TABLE `employee_recognition` 
        ADD COLUMN `status` TINYINT(1) NOT NULL DEFAULT 1;
    ");
        }

        /// <summary>
        /// The deletes match on name only, so they remove every row with these names, including any
        /// rows that existed before Up.
        /// </summary>
        public override void Down()
        {
            // 1. Drop 'status' column
            Execute.Sql(@"
        ALTER TABLE `employee_recognition` 
        DROP COLUMN `status`;
    ");

            // 2. Delete from organisation_modules
            Execute.Sql(@"
        DELETE FROM `organisation_modules` 
        WHERE `modules` = 'Employee Recognition';
    ");

            // 3. Delete from acm_modules
            Execute.Sql(@"
        DELETE FROM `acm_modules` 
        WHERE `name` IN 
            ('Employee Recognition', 'app-Employee Recognition');
    ");
        }
    }
}
