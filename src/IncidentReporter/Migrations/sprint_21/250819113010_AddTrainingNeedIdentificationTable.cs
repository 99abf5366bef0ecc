/*
 * Creates a training need identification table and a courses link table as two FluentMigrator
 * migrations, each reversible through its Down method. The second migration has the larger version
 * number, so it runs after the first when migrating up and is rolled back before it when migrating
 * down. That order lets its foreign key point at a table that already exists, and it lets the
 * parent table be dropped only after the child is gone.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.sprint_21
{
    [Migration(250819113010)]
    public class AddTrainingNeedIdentificationTable : Migration
    {
        public override void Up()
        {
            // id and organisation_id use the raw INT UNSIGNED type rather than AsInt32. created_on
            // and modified_on take the database's current time only when an insert leaves them
            // out, not on later updates.
            Create.Table("training_need_identification")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("uid").AsString(100).NotNullable()
                .WithColumn("name").AsString(255).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // No constraint name is given here, so FluentMigrator generates one from the table and
            // column names.
            Create.ForeignKey()
                .FromTable("training_need_identification").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Dropping the table also removes its foreign key. It would fail while
            // training_need_identification_courses and its key still exist, which the reverse
            // migration order prevents.
            Delete.Table("training_need_identification");
        }
    }

    [Migration(250819123010)]
    public class AddTrainingNeedIdentificationCoursesTable : Migration
    {
        public override void Up()
        {
            // Each row ties one course to one training need identification within an organisation.
            // remarks is optional and limited to 500 characters.
            Create.Table("training_need_identification_courses")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("training_need_identification_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("course_id").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable() // add org
                .WithColumn("remarks").AsString(500).Nullable()
                .WithColumn("is_active").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // The three keys are named explicitly. Every insert must reference existing
            // organisations, training_need_identification and courses rows.
            Create.ForeignKey("FK_tni_courses_org")
                .FromTable("training_need_identification_courses").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey("FK_tni_courses_tni")
                .FromTable("training_need_identification_courses").ForeignColumn("training_need_identification_id")
                .ToTable("training_need_identification").PrimaryColumn("id");

            Create.ForeignKey("FK_tni_courses_course")
                .FromTable("training_need_identification_courses").ForeignColumn("course_id")
                .ToTable("courses").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Dropping this child table first clears the foreign key that would otherwise block
            // rolling back the parent table.
            Delete.Table("training_need_identification_courses");
        }
    }
}
