/*
 * Adds a nullable last_escalation_sent_at timestamp to tasks. Existing tasks start with NULL, and
 * rollback discards the stored values.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250925123100)]
    public class AddLastEscalationSentDateToTasksTable : Migration
    {
        public override void Up()
        {
            Alter.Table("tasks").AddColumn("last_escalation_sent_at").AsDateTime().Nullable();
        }

        public override void Down()
        {
            Delete.Column("last_escalation_sent_at").FromTable("tasks");
        }
    }
}
