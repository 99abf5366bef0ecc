/*
 * Adds a nullable DATETIME due_date to pssr_requests, so existing rows get NULL. Down removes the
 * column together with any dates stored in it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250623120825)]
public class AddDueDateToPssrTable : Migration
{
    public override void Up()
    {
        Alter.Table("pssr_requests")
            .AddColumn("due_date").AsDateTime().Nullable();
    }

    public override void Down()
    {
        Delete.Column("due_date").FromTable("pssr_requests");
    }
}
