/*
 * Records visitor check-in and check-out sessions in a new visitor_attendance table and adds a
 * visitor_status column to user_organisation_visitors, with Down reversing both. Up creates the
 * table, retypes site_id with raw SQL, and then adds the foreign keys and indexes, so the keys are
 * built on the final column types. The raw SQL statements use MySQL syntax.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.sprint_21
{
    [Migration(250814111010)]
    public class CreateVisitorAttendanceTable : Migration
    {
        public override void Up()
        {
            // The latitude and longitude columns use DECIMAL(12, 9): nine fractional digits leave
            // three integer digits, so values up to ±999.999999999 fit, which covers the ±90 and
            // ±180 coordinate ranges. MySQL refreshes updated_on on every row update through ON
            // UPDATE CURRENT_TIMESTAMP, while created_on keeps its insert time.
            Create.Table("visitor_attendance")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("visitor_id").AsInt32().NotNullable()
                .WithColumn("check_in_time").AsDateTime().Nullable()
                .WithColumn("check_out_time").AsDateTime().Nullable()
                .WithColumn("check_in_comment").AsString(1000).Nullable()
                .WithColumn("checkin_photo").AsString(255).Nullable()
                .WithColumn("check_out_comment").AsString(1000).Nullable()
                .WithColumn("checkout_photo").AsString(255).Nullable()
                .WithColumn("duration").AsInt32().Nullable()
                .WithColumn("session_status").AsCustom("ENUM('INPROGRESS','COMPLETED')").Nullable()
                .WithColumn("site_id").AsInt32().Nullable().WithColumnDescription("UNSIGNED")
                .WithColumn("checkin_latitude").AsDecimal(12, 9).Nullable()
                .WithColumn("checkin_longitude").AsDecimal(12, 9).Nullable()
                .WithColumn("checkout_latitude").AsDecimal(12, 9).Nullable()
                .WithColumn("checkout_longitude").AsDecimal(12, 9).Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1)
                .WithColumn("created_on").AsCustom("TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP")
                .WithColumn("updated_on").AsCustom("TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsInt32().Nullable().WithColumnDescription("UNSIGNED")
                .WithColumn("updated_by").AsInt32().Nullable().WithColumnDescription("UNSIGNED");

            // WithColumnDescription only attaches a column comment, so site_id is still signed
            // after Create.Table. This statement makes it unsigned, and it runs before the site
            // foreign key is created so the key sees the unsigned type.
            Execute.Sql(@"
                ALTER TABLE visitor_attendance
                MODIFY COLUMN site_id INT(10) UNSIGNED;
            ");

            // Foreign Key constraints
            Create.ForeignKey("FK_visitor_attendance_visitor_id")
                .FromTable("visitor_attendance").ForeignColumn("visitor_id")
                .ToTable("user_organisation_visitors").PrimaryColumn("id");

            // site_id is nullable, so an attendance row can exist without a site. A non-null value
            // must match an incident_locations id.
            Create.ForeignKey("FK_visitor_attendance_site_id")
                .FromTable("visitor_attendance").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            // Indexes
            Create.Index("idx_visitor_id").OnTable("visitor_attendance").OnColumn("visitor_id");
            Create.Index("idx_site_id").OnTable("visitor_attendance").OnColumn("site_id");
            // session_status accepts only INPROGRESS, COMPLETED or null, so this index covers very
            // few distinct values.
            Create.Index("idx_session_status").OnTable("visitor_attendance").OnColumn("session_status");
            Create.Index("idx_status").OnTable("visitor_attendance").OnColumn("status");
            Create.Index("idx_created_on").OnTable("visitor_attendance").OnColumn("created_on");

            // Existing visitor rows receive the default COMPLETED when the column is added. AFTER
            // only sets the column's position, but it requires person_to_visit_user_id to exist.
            Execute.Sql(@"
                ALTER TABLE user_organisation_visitors
                ADD COLUMN visitor_status ENUM('INPROGRESS', 'COMPLETED') DEFAULT 'COMPLETED' AFTER person_to_visit_user_id;
            ");
        }

        public override void Down()
        {
            // Dropping the table removes its foreign keys and indexes with it, so they need no
            // separate delete.
            Delete.Table("visitor_attendance");

            // Any stored visitor_status values are lost here. A later Up adds the column back with
            // every existing row set to COMPLETED.
            Execute.Sql(@"
                ALTER TABLE user_organisation_visitors
                DROP COLUMN visitor_status;
            ");
        }
    }
}
