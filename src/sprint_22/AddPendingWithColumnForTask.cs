/*
 * Adds two nullable columns in one migration: a free-text pending_with on tasks and an integer
 * status_id on module_assigned_to_preferences. Down removes both.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250915234589, TransactionBehavior.Default)]
    public class AddPendingWithColumnForTask : Migration
    {
        public override void Up()
        {
            Alter.Table("tasks")
                .AddColumn("pending_with").AsCustom("TEXT").Nullable();

            // Both columns are nullable, so existing rows stay valid without any backfill.
            Alter.Table("module_assigned_to_preferences")
                .AddColumn("status_id").AsInt32().Nullable();
        }

        public override void Down()
        {
            Delete.Column("pending_with").FromTable("tasks");
            Delete.Column("status_id").FromTable("module_assigned_to_preferences");
        }
    }
}
