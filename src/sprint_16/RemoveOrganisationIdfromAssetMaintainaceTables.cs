/*
 * Removes organisation_id and its foreign keys from the usage and asset maintenance module tables;
 * Down only adds the columns back.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250626173701)]
    public class RemoveOrganisationIdfromAssetMaintainaceTables : Migration
    {
        public override void Up()
        {   
            // Each foreign key is dropped before its column, since MySQL will not drop a column
            // that a constraint still uses.
            Delete.ForeignKey("fk_usage_org_id").OnTable("usage_maintenance_acm_modules");
            
            Delete.ForeignKey("organisation_id").OnTable("asset_maintenance_acm_modules");

            Delete.Column("organisation_id").FromTable("usage_maintenance_acm_modules");

            Delete.Column("organisation_id").FromTable("asset_maintenance_acm_modules");
        }

        public override void Down()
        {
            // The restored columns are nullable, empty INTs without foreign keys, so the data they
            // held is not brought back.
            Alter.Table("usage_maintenance_acm_modules")
                .AddColumn("organisation_id").AsInt32().Nullable();

            Alter.Table("asset_maintenance_acm_modules")
                .AddColumn("organisation_id").AsInt32().Nullable();    
        }
    }
}
