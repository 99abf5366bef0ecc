/*
 * Adds a required boolean is_manual column to user_kpi_master_lookup on upgrade and drops it again
 * on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.DAL.Migrations
{
    [Migration(260311174500)] // YYMMDDHHmmss
    public class AddIsManualToUserKpiMasterLookup : Migration
    {
        public override void Up()
        {
            // The false default fills existing rows, so the NOT NULL column can be added to a
            // table that already has data.
            Alter.Table("user_kpi_master_lookup")
                .AddColumn("is_manual").AsBoolean().NotNullable().WithDefaultValue(false);
        }

        public override void Down()
        {
            Delete.Column("is_manual").FromTable("user_kpi_master_lookup");
        }
    }
}
