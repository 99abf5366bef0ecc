/*
 * Adds a name column to the plant KPI master and widens both KPI lookup unit enums with a Binary
 * value; Down reverses all three changes.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250810181905)]
public class AddPlantKpiRelatedColumns : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `plant_kpi_master` ADD COLUMN `kpi_master_name` VARCHAR(500) NULL AFTER `organisation_id`;
                
                ALTER TABLE `user_kpi_master_lookup` CHANGE COLUMN `unit` `unit` ENUM('Number', 'Percentage', 'Binary') NULL DEFAULT NULL ;

                ALTER TABLE `plant_kpi_master_lookup` CHANGE COLUMN `unit` `unit` ENUM('Number', 'Percentage', 'Binary') NULL DEFAULT NULL ; 

                SET SQL_SAFE_UPDATES = 1;
            ");
    }

    public override void Down()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `plant_kpi_master` DROP COLUMN `kpi_master_name`;

                UPDATE `user_kpi_master_lookup` SET `unit` = NULL WHERE `unit` = 'Binary';
                
                ALTER TABLE `user_kpi_master_lookup` CHANGE COLUMN `unit` `unit` ENUM('Number', 'Percentage') NULL DEFAULT NULL ;

                UPDATE `plant_kpi_master_lookup` SET `unit` = NULL WHERE `unit` = 'Binary';

                ALTER TABLE `plant_kpi_master_lookup` CHANGE COLUMN `unit` `unit` ENUM('Number', 'Percentage') NULL DEFAULT NULL ; 

                SET SQL_SAFE_UPDATES = 1;
            ");
    }
}
