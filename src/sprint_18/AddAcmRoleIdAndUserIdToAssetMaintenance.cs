/*
 * Adds nullable acm_role_id and user_id integer columns to asset_maintenance, so existing rows get
 * NULL; Down drops both, losing any stored values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18
{
    [Migration(250725151003)]
    public class AddAcmRoleIdAndUserIdToAssetMaintenance : Migration
    {
        public override void Up()
        {
            Alter.Table("asset_maintenance")
                .AddColumn("acm_role_id").AsInt32().Nullable()
                .AddColumn("user_id").AsInt32().Nullable();
        }

        public override void Down()
        {
            Delete.Column("user_id").FromTable("asset_maintenance");
            Delete.Column("acm_role_id").FromTable("asset_maintenance");
        }
    }
}
