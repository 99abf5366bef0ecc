/*
 * Lets the module, category and date columns of user_kpis hold null and adds three nullable
 * unsigned columns. Two of the new columns reference user_kpi_master_config and
 * user_kpi_master_lookup through foreign keys. Down drops those keys, then the new columns, and
 * then sets the module, category, expected_numbers and date columns back to not nullable.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250730112912)]
    public class ModifyUsersKpiTable : Migration
    {
        public override void Up()
        {
             Alter.Column("acm_module_id").OnTable("user_kpis").AsInt32().Nullable();
             Alter.Column("module_category_id").OnTable("user_kpis").AsInt32().Nullable();
             Alter.Column("start_date").OnTable("user_kpis").AsDate().Nullable();
             Alter.Column("end_date").OnTable("user_kpis").AsDate().Nullable();

             Alter.Table("user_kpis")
                  .AddColumn("user_kpi_master_config_id").AsCustom("INT UNSIGNED").Nullable();

             Alter.Table("user_kpis")
                  .AddColumn("user_kpi_master_lookup_id").AsCustom("INT UNSIGNED").Nullable();

             Alter.Table("user_kpis")
                  .AddColumn("achieved_number").AsCustom("INT UNSIGNED").Nullable();

            // This key is given no name, so FluentMigrator generates one from the tables and
            // columns. Down finds it again by repeating the same table and column spec instead of
            // a name.
            Create.ForeignKey().FromTable("user_kpis").ForeignColumn("user_kpi_master_config_id")
                .ToTable("user_kpi_master_config").PrimaryColumn("id");

             Create.ForeignKey("FK_kpi_user_lookup")
                .FromTable("user_kpis").ForeignColumn("user_kpi_master_lookup_id")
                .ToTable("user_kpi_master_lookup").PrimaryColumn("id");

        }

        public override void Down()
        {
            Delete.ForeignKey("FK_kpi_user_lookup").OnTable("user_kpis");
            Delete.ForeignKey().FromTable("user_kpis").ForeignColumn("user_kpi_master_config_id")
                .ToTable("user_kpi_master_config").PrimaryColumn("id");

            // These columns are deleted only after the foreign keys above are gone, because each
            // key depends on its column.
            Delete.Column("user_kpi_master_config_id").FromTable("user_kpis");
            Delete.Column("user_kpi_master_lookup_id").FromTable("user_kpis");
            Delete.Column("achieved_number").FromTable("user_kpis");

            Alter.Column("acm_module_id").OnTable("user_kpis").AsInt32().NotNullable();
            Alter.Column("module_category_id").OnTable("user_kpis").AsInt32().NotNullable();
            Alter.Column("expected_numbers").OnTable("user_kpis").AsInt32().NotNullable();
            Alter.Column("start_date").OnTable("user_kpis").AsDate().NotNullable();
            Alter.Column("end_date").OnTable("user_kpis").AsDate().NotNullable();
        }
    }
}
