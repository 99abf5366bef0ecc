/*
 * Adds a DECIMAL(10, 2) column active_ptw_man_hours_decimal to active_ptw_stats on Up and drops it
 * on Down, with MySQL's SQL_SAFE_UPDATES switched off before each statement and back on after it.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250620111212)]
public class AddActivePtwManHoursDecimalToActivePtwStats : Migration
    {
        public override void Up()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // DECIMAL(10, 2) holds up to eight digits before the point and two after. Existing
            // rows read 0 through DEFAULT 0, but with no NOT NULL the column still accepts NULL.
            var sql = @"
            ALTER TABLE active_ptw_stats
            ADD COLUMN active_ptw_man_hours_decimal DECIMAL(10, 2) DEFAULT 0;
        ";
            Execute.Sql(sql);

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            var sql = @"
            ALTER TABLE active_ptw_stats
            DROP COLUMN active_ptw_man_hours_decimal;
        ";
            Execute.Sql(sql);

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
