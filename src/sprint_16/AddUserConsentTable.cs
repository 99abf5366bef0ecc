/*
 * Creates a table holding one consent record per user and organisation pair, tied to users and
 * organisations by foreign keys, and adds a not-null flag to organisation settings. Down removes
 * the flag column first and then unwinds the table pieces in reverse.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250528123907)]
public class AddUserConsentTable : Migration
{
    public override void Up()
    {
        Create.Table("user_registration_consents")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("org_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("consent_status").AsByte().NotNullable()
            .WithColumn("notification_medium").AsByte().Nullable()
            .WithColumn("reference_id").AsString(255).Nullable()
            .WithColumn("message_sid").AsCustom("TEXT").Nullable()
            .WithColumn("message_text").AsCustom("TEXT").Nullable()
            .WithColumn("consented_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
            .WithColumn("created_by").AsInt32().Nullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsByte().WithDefaultValue(1);

        Create.ForeignKey("fk_user_consents_user")
            .FromTable("user_registration_consents").ForeignColumn("user_id")
            .ToTable("users").PrimaryColumn("id");

        Create.ForeignKey("fk_user_consents_org")
            .FromTable("user_registration_consents").ForeignColumn("org_id")
            .ToTable("organisations").PrimaryColumn("id");

        // A second row for the same user and organisation then fails to insert, so a changed
        // consent must update the existing row.
        Create.UniqueConstraint("uq_user_org")
            .OnTable("user_registration_consents")
            .Columns("user_id", "org_id");

        // The default fills existing settings rows with 0 so that a not-null column can be added
        // to a populated table.
        Alter.Table("organisation_settings")
            .AddColumn("user_consent_required").AsByte().NotNullable().WithDefaultValue(0);
    }

    public override void Down()
    {
        // The foreign keys go before the constraint, which backs the user key, and all of them
        // before the table is dropped.
        Delete.Column("user_consent_required").FromTable("organisation_settings");
        Delete.ForeignKey("fk_user_consents_user").OnTable("user_registration_consents");
        Delete.ForeignKey("fk_user_consents_org").OnTable("user_registration_consents");
        Delete.UniqueConstraint("uq_user_org").FromTable("user_registration_consents");
        Delete.Table("user_registration_consents");
    }
}
