/*
 * Creates moc_reminder_status, whose rows tie a reminder to an organisation, an MoC request and a
 * user, with a numeric status and dates for when the reminder is due, fired and completed. Up
 * builds the table, then one index per reference column, then a foreign key from each of those
 * columns to its parent table's id. Down undoes this in reverse order: keys, then indexes, then
 * the table.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number and records it
    /// once applied, so the number must stay unique among the migrations.
    /// </summary>
    [Migration(250623101802)]
    public class AddMocReminderStatusTable : Migration
    {
        /// <summary>
        /// The referenced tables organisations, moc_reminders, moc_requests and users must already
        /// exist with an id column, or creating the foreign keys below fails.
        /// </summary>
        public override void Up()
        {
            // organisation_id and user_id use INT UNSIGNED because MySQL rejects a foreign key
            // whose column differs in signedness from the referenced id. reminder_status is 0 when
            // an insert omits it, triggered_on and completed_on stay null until written, and
            // modified_on gets the current time only as an insert default.
            Create.Table("moc_reminder_status")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable() // ✅ Matches `organisations.id`
                .WithColumn("reminder_id").AsInt32().NotNullable() // ✅ Matches `moc_reminders.id`
                .WithColumn("moc_id").AsInt32().NotNullable() // ✅ Matches `moc_requests.id`
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable() // ✅ Matches `users.id`
                .WithColumn("reminder_status").AsByte().NotNullable().WithDefaultValue(0)
                .WithColumn("reminder_trigger_date").AsDateTime().NotNullable()
                .WithColumn("triggered_on").AsDateTime().Nullable()
                .WithColumn("completed_on").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime);

            // ✅ Index for faster retrieval by Organisation
            Create.Index("IX_moc_reminder_status_organisation_id")
                .OnTable("moc_reminder_status")
                .OnColumn("organisation_id");

            // ✅ Index for faster retrieval by Reminder
            Create.Index("IX_moc_reminder_status_reminder_id")
                .OnTable("moc_reminder_status")
                .OnColumn("reminder_id");

            // ✅ Index for faster retrieval by MoC Request
            Create.Index("IX_moc_reminder_status_moc_id")
                .OnTable("moc_reminder_status")
                .OnColumn("moc_id");

            // ✅ Index for faster retrieval by User
            Create.Index("IX_moc_reminder_status_user_id")
                .OnTable("moc_reminder_status")
                .OnColumn("user_id");

            // ✅ Foreign key constraint to organisations table
            Create.ForeignKey("moc_reminder_status_ibfk_1")
                .FromTable("moc_reminder_status").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // ✅ Foreign key constraint to moc_reminders table
            Create.ForeignKey("moc_reminder_status_ibfk_2")
                .FromTable("moc_reminder_status").ForeignColumn("reminder_id")
                .ToTable("moc_reminders").PrimaryColumn("id");

            // ✅ Foreign key constraint to moc_requests table
            Create.ForeignKey("moc_reminder_status_ibfk_3")
                .FromTable("moc_reminder_status").ForeignColumn("moc_id")
                .ToTable("moc_requests").PrimaryColumn("id");

            // ✅ Foreign key constraint to users table
            Create.ForeignKey("moc_reminder_status_ibfk_4")
                .FromTable("moc_reminder_status").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // ✅ Drop foreign key constraints before dropping the table
            Delete.ForeignKey("moc_reminder_status_ibfk_1").OnTable("moc_reminder_status");
            // Keys are dropped by name, so these names must match the ones given in Up.
            Delete.ForeignKey("moc_reminder_status_ibfk_2").OnTable("moc_reminder_status");
            Delete.ForeignKey("moc_reminder_status_ibfk_3").OnTable("moc_reminder_status");
            Delete.ForeignKey("moc_reminder_status_ibfk_4").OnTable("moc_reminder_status");

            // ✅ Drop indexes before dropping the table
            Delete.Index("IX_moc_reminder_status_organisation_id").OnTable("moc_reminder_status");
            // The keys are removed first because MySQL refuses to drop an index that a foreign key
            // still relies on.
            Delete.Index("IX_moc_reminder_status_reminder_id").OnTable("moc_reminder_status");
            Delete.Index("IX_moc_reminder_status_moc_id").OnTable("moc_reminder_status");
            Delete.Index("IX_moc_reminder_status_user_id").OnTable("moc_reminder_status");

            // ✅ Finally, drop the table
            Delete.Table("moc_reminder_status");
        }
    }
}
