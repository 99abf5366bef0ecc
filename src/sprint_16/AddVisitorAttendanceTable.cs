/*
 * Creates the visitor_attendance table, which stores check-in and check-out times for one visiting
 * record and the users who performed each, and drops it on rollback. Its version number is the
 * highest of the three migrations, so it runs after visitors_visiting_records, which its visit_id
 * foreign key needs to exist.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250613173515L)]
    public class AddVisitorAttendanceTable : Migration
    {
        public override void Up()
        {
            Create.Table("visitor_attendance")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("visit_id").AsInt32().NotNullable()
                .WithColumn("check_in_time").AsDateTime().Nullable()
                .WithColumn("check_out_time").AsDateTime().Nullable()
                .WithColumn("checkin_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("checkout_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1);

            Create.ForeignKey()
                .FromTable("visitor_attendance").ForeignColumn("visit_id")
                .ToTable("visitors_visiting_records").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("visitor_attendance").ForeignColumn("checkin_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("visitor_attendance").ForeignColumn("checkout_by")
                .ToTable("users").PrimaryColumn("id");
        }
        public override void Down()
        {
            // Dropping the table also removes its three foreign keys.
            Delete.Table("visitor_attendance");
        }
    }
}
