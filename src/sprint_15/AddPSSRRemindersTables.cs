/*
 * Creates two MySQL tables for PSSR reminders and adds a due date to PSSR requests. pssr_reminders
 * holds one row per reminder setting: days, hours and minutes counts, notification, email and
 * WhatsApp flags, and links to an organisation, a PSSR request and a user. pssr_reminder_status
 * rows point at a reminder and record its trigger date and the optional triggered and completed
 * times. Raw SQL makes each table's modified_on column refresh itself on every row update. Down
 * removes everything Up added, dropping the status table before the table it references.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_15
{
    /// <summary>
    /// Migration to create tables for managing PSSR reminders and reminder statuses,
    /// as well as updates to pssr_requests to include a due date.
    /// </summary>
    [Migration(250605200500, TransactionBehavior.Default)]
    public class AddPSSRRemindersTables : Migration
    {
        /// <summary>
        /// The steps run in a set order: pssr_reminders and its keys come first, because
        /// pssr_reminder_status later declares a foreign key to pssr_reminders.id.
        /// </summary>
        public override void Up()
        {
            // Create pssr_reminders table
            Create.Table("pssr_reminders")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("pssr_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("days").AsInt32().NotNullable()
                .WithColumn("hours").AsInt32().NotNullable()
                .WithColumn("minutes").AsInt32().NotNullable()
                .WithColumn("notification").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("email").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("whatsapp").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("reminder_time").AsCustom("TINYINT UNSIGNED").NotNullable()
                .WithColumn("pssr_uid").AsString(100).NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsBoolean().NotNullable().WithDefaultValue(true);

            // No delete rule is set, so the database default applies. An organisation, request or
            // user that still has reminders cannot be deleted until those rows are removed.
            Create.ForeignKey("fk_pssr_reminders_organisation")
                .FromTable("pssr_reminders").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // pssr_id is the enforced link to the request. The pssr_uid string column stored
            // beside it has no foreign key, so nothing keeps the two consistent.
            Create.ForeignKey("fk_pssr_reminders_pssr_requests")
                .FromTable("pssr_reminders").ForeignColumn("pssr_id")
                .ToTable("pssr_requests").PrimaryColumn("id");

            // The modified_on ALTER that follows runs after the keys; it only changes that
            // column's default and update behaviour.
            Create.ForeignKey("fk_pssr_reminders_user")
                .FromTable("pssr_reminders").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            // Enable automatic update of modified_on in pssr_reminders
            Execute.Sql(@"
                ALTER TABLE `pssr_reminders`
                MODIFY COLUMN `modified_on` DATETIME 
                DEFAULT CURRENT_TIMESTAMP 
                ON UPDATE CURRENT_TIMESTAMP;
            ");

            // Create pssr_reminder_status table
            Create.Table("pssr_reminder_status")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("reminder_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("pssr_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("reminder_status").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("reminder_trigger_date").AsDateTime().NotNullable()
                .WithColumn("triggered_on").AsDateTime().Nullable()
                .WithColumn("completed_on").AsDateTime().Nullable()
                .WithColumn("created_on").AsCustom("TIMESTAMP").NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("TIMESTAMP").Nullable().WithDefault(SystemMethods.CurrentDateTime);

            // Status rows repeat organisation_id, pssr_id and user_id from their reminder. Each
            // copy gets its own key, so each must separately point at an existing row.
            Create.ForeignKey("fk_pssr_reminder_status_organisation")
                .FromTable("pssr_reminder_status").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // This key makes pssr_reminder_status depend on pssr_reminders, which fixes the drop
            // order in Down.
            Create.ForeignKey("fk_pssr_reminder_status_reminder")
                .FromTable("pssr_reminder_status").ForeignColumn("reminder_id")
                .ToTable("pssr_reminders").PrimaryColumn("id");

            // Enforces that pssr_id names an existing request, matching the same key on
            // pssr_reminders.
            Create.ForeignKey("fk_pssr_reminder_status_pssr_requests")
                .FromTable("pssr_reminder_status").ForeignColumn("pssr_id")
                .ToTable("pssr_requests").PrimaryColumn("id");

            // Enforces that user_id names an existing user.
            Create.ForeignKey("fk_pssr_reminder_status_user")
                .FromTable("pssr_reminder_status").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            // Enable automatic update of modified_on in pssr_reminder_status
            Execute.Sql(@"
                ALTER TABLE `pssr_reminder_status`
                MODIFY COLUMN `modified_on` TIMESTAMP 
                DEFAULT CURRENT_TIMESTAMP 
                ON UPDATE CURRENT_TIMESTAMP;
            ");

            // due_date is nullable, so existing pssr_requests rows stay valid without a value and
            // need no backfill.
            Alter.Table("pssr_requests")
                .AddColumn("due_date").AsDateTime().Nullable();
        }

        /// <summary>
        /// Undoes Up. Any reminder data and due dates are lost when it runs.
        /// </summary>
        public override void Down()
        {
            // The due_date column has no dependents, so dropping it first is independent of the
            // table drops.
            Delete.Column("due_date").FromTable("pssr_requests");
            // Must come before dropping pssr_reminders, because its reminder_id foreign key still
            // references that table.
            Delete.Table("pssr_reminder_status");
            // Dropped last, once no table references it.
            Delete.Table("pssr_reminders");
        }
    }
}
