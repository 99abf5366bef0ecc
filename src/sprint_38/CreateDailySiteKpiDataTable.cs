/*
 * Creates daily_site_kpi_data with raw SQL to hold one count per organisation, site, KPI lookup
 * and day, indexed by date and by lookup id. It also adds two boolean flags, is_manual and
 * is_daily_computed, to plant_kpi_master_lookup. Down removes the flags first, then the indexes,
 * then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_38
{
    // Title: Edit Daily KPI Data Onwards sprint_38
    // Description: Creates daily_site_kpi_data table to store day-wise KPI values
    // Created By: AI
    // DbChange/Non-DbChange: DbChange 
    [Migration(260323150000)]
    public class CreateDailySiteKpiDataTable: Migration
    {
        public override void Up()
        {
            // The unique key uk_daily_kpi rejects a second row for the same org_id, site_id,
            // kpi_lookup_id and kpi_date, so writers must update an existing day instead of
            // inserting another. day is separate free text and is not filled from kpi_date.
            Execute.Sql(@"
                CREATE TABLE daily_site_kpi_data (
                    id INT AUTO_INCREMENT PRIMARY KEY,

                    org_id INT NOT NULL,
                    site_id INT NOT NULL,
                    kpi_lookup_id INT NOT NULL,

                    kpi_date DATE NOT NULL,
                    day VARCHAR(10),
                    count INT DEFAULT 0,

                    status TINYINT DEFAULT 1,

                    created_on DATETIME DEFAULT CURRENT_TIMESTAMP,
                    created_by INT,

                    modified_on DATETIME NULL,
                    modified_by INT NULL,

                    UNIQUE KEY uk_daily_kpi (org_id, site_id, kpi_lookup_id, kpi_date)
                );
            ");

            // The unique key starts with org_id, so it cannot serve queries that filter only by
            // kpi_date or only by kpi_lookup_id. These two single-column indexes cover those
            // cases.
            Execute.Sql(@"
                CREATE INDEX idx_daily_site_kpi_data_kpi_date
                ON daily_site_kpi_data (kpi_date);
            ");

            Execute.Sql(@"
                CREATE INDEX idx_daily_site_kpi_data_kpi_lookup_id
                ON daily_site_kpi_data (kpi_lookup_id);
            ");

            // NOT NULL with a default of false fills every existing lookup row with false, so
            // readers never see NULL in either flag.
            Alter.Table("plant_kpi_master_lookup")
                .AddColumn("is_manual")
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);

            Alter.Table("plant_kpi_master_lookup")
                .AddColumn("is_daily_computed")
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
        }

        public override void Down()
        {
            Delete.Column("is_daily_computed").FromTable("plant_kpi_master_lookup");
            Delete.Column("is_manual").FromTable("plant_kpi_master_lookup");

            // The indexes are dropped before the table that holds them. Each drop is a separate
            // statement, so one failure stops Down before the table is removed.
            Execute.Sql("DROP INDEX idx_daily_site_kpi_data_kpi_date ON daily_site_kpi_data;");
            Execute.Sql("DROP INDEX idx_daily_site_kpi_data_kpi_lookup_id ON daily_site_kpi_data;");

            Execute.Sql("DROP TABLE daily_site_kpi_data;");
        }
    }
}
