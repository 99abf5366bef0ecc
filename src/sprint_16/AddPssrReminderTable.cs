/*
 * Creates pssr_reminders. Each row links an organisation, a PSSR request and a user, and holds a
 * days/hours/minutes offset, three channel flags (notification, email, whatsapp), reminder_time
 * and pssr_uid. Three named foreign keys point to organisations, pssr_requests and users. Down
 * drops the table, which removes those keys too.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250623123825)]
public class AddPssrReminderTable : Migration
{
    public override void Up()
    {
        Create.Table("pssr_reminders")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("pssr_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("days").AsInt32().NotNullable()
            .WithColumn("hours").AsInt32().NotNullable()
            .WithColumn("minutes").AsInt32().NotNullable()
            .WithColumn("notification").AsBoolean().NotNullable().WithDefaultValue(0)
            .WithColumn("email").AsBoolean().NotNullable().WithDefaultValue(0)
            .WithColumn("whatsapp").AsBoolean().NotNullable().WithDefaultValue(0)
            .WithColumn("reminder_time").AsCustom("TINYINT UNSIGNED").NotNullable()
            .WithColumn("pssr_uid").AsString(100).NotNullable()
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

        // Explicit names let later migrations refer to these constraints by name.
        Create.ForeignKey("fk_pssr_reminders_org")
            .FromTable("pssr_reminders").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id");

        Create.ForeignKey("fk_pssr_reminders_pss_request")
            .FromTable("pssr_reminders").ForeignColumn("pssr_id")
            .ToTable("pssr_requests").PrimaryColumn("id");

        Create.ForeignKey("fk_pssr_reminders_user")
            .FromTable("pssr_reminders").ForeignColumn("user_id")
            .ToTable("users").PrimaryColumn("id");
    }

    public override void Down()
    {
        Delete.Table("pssr_reminders");
    }
}
