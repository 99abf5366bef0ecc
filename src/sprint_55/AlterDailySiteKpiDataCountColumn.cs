/*
 * Changes daily_site_kpi_data.count from INT to DECIMAL(12,4), and back on rollback, where any
 * fractional parts are lost.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_55;

[Migration(260820142000)]
public class AlterDailySiteKpiDataCountColumn : Migration
{
    public override void Up()
    {
        // MODIFY COLUMN redefines the whole column, so any NOT NULL or default not restated here
        // is dropped.
        Execute.Sql(@"
            ALTER TABLE daily_site_kpi_data
            MODIFY COLUMN count DECIMAL(12,4);
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE daily_site_kpi_data
            MODIFY COLUMN count INT;
        ");
    }
}
