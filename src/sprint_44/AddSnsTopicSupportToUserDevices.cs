/*
 * Adds nullable topic_arn, subscription_arn and deployment_channel columns to user_devices, so
 * existing device rows hold NULL in each.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
    [Migration(260522121212, TransactionBehavior.Default)]
    public class AddSnsTopicSupportToUserDevices : Migration
    {
        public override void Up()
        {
            Alter.Table("user_devices")
                 .AddColumn("topic_arn")
                 .AsString(500)
                 .Nullable()
                 .AddColumn("subscription_arn")
                 .AsString(500)
                 .Nullable();

            // Uses raw SQL because the column is a MySQL ENUM. A value outside PRODUCTION and
            // STAGING is rejected or stored as an empty string, depending on SQL mode.
            Execute.Sql(@"
            ALTER TABLE user_devices
            ADD COLUMN deployment_channel 
            ENUM('PRODUCTION', 'STAGING') NULL;
        ");
        }

        public override void Down()
        {
            Delete.Column("topic_arn")
                  .FromTable("user_devices");

            Delete.Column("subscription_arn")
                  .FromTable("user_devices");

            Delete.Column("deployment_channel")
                  .FromTable("user_devices");
        }
    }
}
