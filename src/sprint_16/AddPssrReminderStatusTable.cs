/*
 * Creates the pssr_reminder_status table, which tracks each reminder occurrence for a PSSR request
 * and user. A row starts with reminder_status 0 and a required reminder_trigger_date. Its nullable
 * triggered_on and completed_on columns are left empty until those events are written. Four
 * foreign keys link each row to organisations, pssr_reminders, pssr_requests and users.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

/// <summary>
/// This version is larger than AddMocReminderTable's, so it runs after that migration.
/// </summary>
[Migration(250623125825)]
public class AddPssrReminderStatusTable : Migration
{
    public override void Up()
    {
        // All four reference columns are INT UNSIGNED, and the referenced id columns must have a
        // compatible type for the foreign keys below to be created.
        Create.Table("pssr_reminder_status")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("reminder_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("pssr_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("reminder_status").AsByte().NotNullable().WithDefaultValue(0)
            .WithColumn("reminder_trigger_date").AsDateTime().NotNullable()
            .WithColumn("triggered_on").AsDateTime().Nullable()
            .WithColumn("completed_on").AsDateTime().Nullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime);

        Create.ForeignKey("fk_pssr_rs_org_id")
            .FromTable("pssr_reminder_status").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id");

        // pssr_reminders must already exist when this migration runs.
        Create.ForeignKey("fk_pssr_rs_reminder_id")
            .FromTable("pssr_reminder_status").ForeignColumn("reminder_id")
            .ToTable("pssr_reminders").PrimaryColumn("id");

        Create.ForeignKey("fk_pssr_rs_pssr_request")
            .FromTable("pssr_reminder_status").ForeignColumn("pssr_id")
            .ToTable("pssr_requests").PrimaryColumn("id");

        Create.ForeignKey("fk_pssr_rs_user_id")
            .FromTable("pssr_reminder_status").ForeignColumn("user_id")
            .ToTable("users").PrimaryColumn("id");
    }

    public override void Down()
    {
        // Dropping the table also removes its foreign keys, so no separate delete steps are
        // needed.
        Delete.Table("pssr_reminder_status");
    }
}
