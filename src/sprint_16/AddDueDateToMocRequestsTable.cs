/*
 * Adds a nullable due_date column to moc_requests, and Down drops it again, which discards any
 * dates stored there.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250624014801)]
    public class AddDueDateToMocRequestsTable : Migration
    {
        public override void Up()
        {
            // Nullable, so existing rows need no value.
            Alter.Table("moc_requests")
                .AddColumn("due_date").AsDateTime().Nullable();
        }

        public override void Down()
        {
            Delete.Column("due_date").FromTable("moc_requests");
        }
    }
}
