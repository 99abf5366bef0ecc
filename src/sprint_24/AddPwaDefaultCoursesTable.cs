/*
 * Creates pwa_default_courses, a table of default course assignments for an organisation. Each row
 * is scoped by user type and optionally tied to a role and a training batch. Only course_id and
 * training_batch_id get foreign keys, so org_id and role_id are not checked. created_on has no
 * default, so inserts must provide it. Down removes both keys before dropping the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_24;

[Migration(251001114500)]
public class AddPwaDefaultCoursesTable : Migration
{
    public override void Up()
    {
        Create.Table("pwa_default_courses")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("org_id").AsInt32().NotNullable()
            .WithColumn("course_id").AsInt32().NotNullable()
            .WithColumn("training_batch_id").AsInt32().Nullable()
            .WithColumn("user_type").AsCustom("ENUM('Employee','Contractor','Visitor')").NotNullable()
            .WithColumn("role_id").AsInt32().Nullable()
            .WithColumn("created_on").AsDateTime().NotNullable()
            .WithColumn("created_by").AsInt32().Nullable()
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("modified_by").AsInt32().Nullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

        Create.ForeignKey("fk_pwa_default_courses_course")
            .FromTable("pwa_default_courses").ForeignColumn("course_id")
            .ToTable("courses").PrimaryColumn("id");

        // training_batch_id is nullable, and NULL values skip this check, so a row can name no
        // batch.
        Create.ForeignKey("fk_pwa_default_courses_batch")
            .FromTable("pwa_default_courses").ForeignColumn("training_batch_id")
            .ToTable("course_batches").PrimaryColumn("id");
    }

    public override void Down()
    {
        // The foreign keys are dropped explicitly, before the table itself, in this Down.
        Delete.ForeignKey("fk_pwa_default_courses_course").OnTable("pwa_default_courses");
        Delete.ForeignKey("fk_pwa_default_courses_batch").OnTable("pwa_default_courses");
        Delete.Table("pwa_default_courses");
    }
}
