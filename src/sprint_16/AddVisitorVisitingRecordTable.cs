/*
 * Creates visitors_visiting_records, one row per visit, holding visitor details, location,
 * organisation, host user, approver and visit type, and drops it on rollback. Its version number
 * places it after visitor_visit_type, which it references, and before visitor_attendance, which
 * references it. Five foreign keys tie it to organisations, users, incident_locations and
 * visitor_visit_type.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250613172012L)]
    public class AddVisitorVisitingRecordTable : Migration
    {
        public override void Up()
        {
            Create.Table("visitors_visiting_records")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("uid").AsString(255).NotNullable()
                .WithColumn("visitor_name").AsString(200).NotNullable()
                .WithColumn("visitor_mobile").AsString(20).NotNullable()
                .WithColumn("visitor_photo").AsString(1000).NotNullable()
                .WithColumn("visit_type").AsInt32().NotNullable()
                .WithColumn("location_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("person_to_visit_user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("visitor_count").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("other_visitor_names").AsString(1000).Nullable()
                .WithColumn("visitor_entry_time").AsDateTime().Nullable()
                .WithColumn("visitor_expected_exit_time").AsDateTime().Nullable()
                .WithColumn("purpose_of_visit").AsCustom("TEXT").Nullable()
                .WithColumn("is_induction_done").AsBoolean().Nullable()
                .WithColumn("visit_approved_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("visit_request_status").AsInt32().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1);

            Create.ForeignKey()
                .FromTable("visitors_visiting_records").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("visitors_visiting_records").ForeignColumn("person_to_visit_user_id")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("visitors_visiting_records").ForeignColumn("visit_approved_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("visitors_visiting_records").ForeignColumn("location_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("visitors_visiting_records").ForeignColumn("visit_type")
                .ToTable("visitor_visit_type").PrimaryColumn("id");
        }
        public override void Down()
        {
            // visitor_attendance, which references this table, has the higher version number, so
            // it is rolled back before this drop.
            Delete.Table("visitors_visiting_records");
        }
    }
}
