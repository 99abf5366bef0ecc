/*
 * Creates the course_questions table, tied to courses by a named foreign key and indexed on
 * quiz_type; Down undoes Up step by step in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so this one runs before the
    /// two user_kpi_master migrations, whose version numbers are higher.
    /// </summary>
    [Migration(250723180001)]
    public class AddCourseQuestionsTable : Migration
    {
        public override void Up()
        {
            // AsCustom passes MySQL types such as INT UNSIGNED, ENUM and TINYINT UNSIGNED through
            // as written, so display_order holds only 0 to 255 and quiz_type only its two listed
            // values; created_on has no default and is not nullable, so every insert must supply
            // it.
            Create.Table("course_questions")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("course_id").AsInt32().NotNullable()
                .WithColumn("question").AsString(1000).NotNullable()
                .WithColumn("reference_image").AsString(256).Nullable()
                .WithColumn("quiz_type").AsCustom("ENUM('PreTraining','PostTraining')").NotNullable()
                .WithColumn("display_order").AsCustom("TINYINT UNSIGNED").WithDefaultValue(0)
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1)
                .WithColumn("is_mandatory").AsCustom("TINYINT").WithDefaultValue(0)
                .WithColumn("question_type").AsCustom("ENUM('MCQ')").WithDefaultValue("MCQ")
                .WithColumn("no_of_options").AsInt32().Nullable()
                .WithColumn("multi_select").AsBoolean().WithDefaultValue(false)
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable();

            // Foreign key
            Create.ForeignKey("fk_course_questions_course_id")
                .FromTable("course_questions").ForeignColumn("course_id")
                .ToTable("courses").PrimaryColumn("id");

            // Additional indexes
            Create.Index("idx_course_questions_quiz_type").OnTable("course_questions").OnColumn("quiz_type");
        }

        /// <summary>
        /// The index and the foreign key are dropped before the table, the reverse of the order in
        /// which Up created them.
        /// </summary>
        public override void Down()
        {
            Delete.Index("idx_course_questions_quiz_type").OnTable("course_questions");
            Delete.ForeignKey("fk_course_questions_course_id").OnTable("course_questions");
            Delete.Table("course_questions");
        }
    }
}
