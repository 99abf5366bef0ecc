/*
 * Adds a nullable achieved rating to user KPIs and a nullable name to the KPI master table through
 * raw MySQL; Down drops both columns, discarding any values stored in them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250810160905)]
public class AddEmployeeKpiRelatedColumns : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `user_kpis` ADD COLUMN `achieved_rating` INT(10) UNSIGNED NULL;

                ALTER TABLE `user_kpi_master` ADD COLUMN `kpi_master_name` VARCHAR(500) NULL AFTER `organisation_id`;

                SET SQL_SAFE_UPDATES = 1;
            ");
    }

    public override void Down()
    {
        Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE `user_kpis` DROP COLUMN `achieved_rating`;

                ALTER TABLE `user_kpi_master` DROP COLUMN `kpi_master_name`;

                SET SQL_SAFE_UPDATES = 1;
            ");
    }
}
