/*
 * Adds a boolean is_online column to permit_to_work that defaults to true, so existing rows read
 * as online, and drops it again on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250707102500)]
public class AddIsOnlineColumnInPermitToWork : Migration
{
    public override void Up()
    {
        /*-----------------------------------is_online-----------------------------------*/
        Alter.Table("permit_to_work")
            .AddColumn("is_online").AsBoolean()
            .WithDefaultValue(true);
    }

    public override void Down()
    {
        Delete.Column("is_online").FromTable("permit_to_work");
    }
}
