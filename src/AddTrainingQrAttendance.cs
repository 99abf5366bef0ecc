/*
 * Adds attendance-tracking columns to batch_participants, creates a table of per-participant QR
 * attendance requests with a Pending, Accepted or Rejected decision, and widens the entity_type
 * enum on the training need identification history table. FluentMigrator runs Up when this
 * migration has not yet been applied and Down when rolling it back.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number.
    /// </summary>
    [Migration(261008120000)]
    public class AddTrainingQrAttendance : Migration
    {
        /// <summary>
        /// Existing batch_participants rows get false in is_additional_participant because the
        /// column is NOT NULL with a default. The two attendance_marked columns start as null on
        /// those rows.
        /// </summary>
        public override void Up()
        {
            // batch_participants enhancements
            Alter.Table("batch_participants")
                .AddColumn("is_additional_participant").AsBoolean().NotNullable().WithDefaultValue(false)
                .AddColumn("attendance_marked_on").AsDateTime().Nullable()
                .AddColumn("attendance_marked_by").AsCustom("INT UNSIGNED").Nullable();

            // training_attendance_qr_requests
            Create.Table("training_attendance_qr_requests")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("batch_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("participant_user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("decision_status").AsCustom("ENUM('Pending','Accepted','Rejected')").NotNullable().WithDefaultValue("Pending")
                .WithColumn("decision_reason").AsString(1000).Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // At most one request row may exist per organisation, batch and participant. A second
            // insert for the same three ids fails whatever its decision_status or status.
            Create.Index("uq_training_qr_request")
                .OnTable("training_attendance_qr_requests")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("batch_id").Ascending()
                .OnColumn("participant_user_id").Ascending()
                .WithOptions().Unique();

            // TNI history enum update
            Execute.Sql(@"
            ALTER TABLE training_need_identification_history
            MODIFY COLUMN entity_type ENUM('Tni','TrainingRegister') NOT NULL;");
        }

        public override void Down()
        {
            // Dropping the table also drops uq_training_qr_request, so no separate index delete is
            // needed. The column deletes that follow discard any attendance data held in them.
            Delete.Table("training_attendance_qr_requests");
            Delete.Column("is_additional_participant").FromTable("batch_participants");
            Delete.Column("attendance_marked_on").FromTable("batch_participants");
            Delete.Column("attendance_marked_by").FromTable("batch_participants");
        }
    }
}
