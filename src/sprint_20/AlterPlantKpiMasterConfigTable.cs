/*
 * Adds a nullable unit column to plant_kpi_master_config, placed right after
 * plant_kpi_master_lookup_id. It accepts only Number, Percentage or Binary, and existing rows get
 * NULL. Down drops the column and any units stored in it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250818132905, TransactionBehavior.Default)]
    public class AlterPlantKpiMasterConfigTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE plant_kpi_master_config
                ADD COLUMN unit ENUM('Number','Percentage','Binary') NULL AFTER plant_kpi_master_lookup_id;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE plant_kpi_master_config
                DROP COLUMN unit;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
