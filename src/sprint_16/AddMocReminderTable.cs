/*
 * Creates the moc_reminders table with FluentMigrator. Each row ties a user's reminder to a
 * moc_requests row, stores an offset split into days, hours and minutes, and has three channel
 * flags: notification, email and whatsapp. Up builds the table first, then the indexes, then the
 * foreign keys to organisations, moc_requests and users. Down undoes these steps in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

/// <summary>
/// FluentMigrator applies migrations in ascending version order and records each version once, so
/// this number must stay unique.
/// </summary>
[Migration(250623101801)]
public class AddMocReminderTable : Migration
{
    public override void Up()
    {
        // organisation_id and user_id use the raw INT UNSIGNED type through AsCustom, while moc_id
        // and created_by are plain signed Int32 columns; the three channel flags default to false,
        // so a row that sets none of them selects no channel.
        Create.Table("moc_reminders")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("moc_id").AsInt32().NotNullable()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("days").AsInt32().NotNullable()
            .WithColumn("hours").AsInt32().NotNullable()
            .WithColumn("minutes").AsInt32().NotNullable()
            .WithColumn("notification").AsBoolean().NotNullable().WithDefaultValue(false)
            .WithColumn("email").AsBoolean().NotNullable().WithDefaultValue(false)
            .WithColumn("whatsapp").AsBoolean().NotNullable().WithDefaultValue(false)
            .WithColumn("reminder_time").AsCustom("TINYINT UNSIGNED").NotNullable()
            .WithColumn("moc_uid").AsString(100).NotNullable()
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(true); // Active = 1

        // Create indexes for performance
        Create.Index("IX_moc_reminders_organisation_id")
            .OnTable("moc_reminders")
            .OnColumn("organisation_id");

        // Lets queries that filter reminders by their MOC request avoid a full table scan.
        Create.Index("IX_moc_reminders_moc_id")
            .OnTable("moc_reminders")
            .OnColumn("moc_id");

        // Lets queries that filter reminders by their user avoid a full table scan.
        Create.Index("IX_moc_reminders_user_id")
            .OnTable("moc_reminders")
            .OnColumn("user_id");

        // Each foreign key needs the referenced table and its id column to exist already, so
        // earlier migrations must have created organisations, moc_requests and users.
        Create.ForeignKey("moc_reminder_ibfk_1")
            .FromTable("moc_reminders")
            .ForeignColumn("organisation_id")
            .ToTable("organisations")
            .PrimaryColumn("id");

        Create.ForeignKey("moc_reminder_ibfk_2")
            .FromTable("moc_reminders")
            .ForeignColumn("moc_id")
            .ToTable("moc_requests")
            .PrimaryColumn("id");

        Create.ForeignKey("moc_reminder_ibfk_3")
            .FromTable("moc_reminders")
            .ForeignColumn("user_id")
            .ToTable("users")
            .PrimaryColumn("id");

    }

    /// <summary>
    /// Foreign keys are dropped before the indexes because a database such as MySQL refuses to drop
    /// an index that a foreign key still relies on.
    /// </summary>
    public override void Down()
    {
        // Drop foreign keys first
        Delete.ForeignKey("moc_reminder_ibfk_1").OnTable("moc_reminders");
        Delete.ForeignKey("moc_reminder_ibfk_2").OnTable("moc_reminders");
        Delete.ForeignKey("moc_reminder_ibfk_3").OnTable("moc_reminders");

        // Drop indexes
        Delete.Index("IX_moc_reminders_organisation_id").OnTable("moc_reminders");
        Delete.Index("IX_moc_reminders_moc_id").OnTable("moc_reminders");
        Delete.Index("IX_moc_reminders_user_id").OnTable("moc_reminders");     

        // Drop table
        Delete.Table("moc_reminders");
    }
}
