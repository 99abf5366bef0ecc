/*
 * Creates the course_question_options table, which holds the answer options of a course question
 * and is tied to course_questions.id by a foreign key; Down removes that key and then the table.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
	[Migration(250723180002)]
	public class AddCourseQuestionOptionsTable : Migration
	{
		public override void Up()
		{
            // Only question_id, label and created_on must be supplied, so an insert with just
            // those gets display_order 0, expected_answer false and status 1.
            Create.Table("course_question_options")
			.WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
			.WithColumn("question_id").AsCustom("INT UNSIGNED").NotNullable()
			.WithColumn("label").AsString(255).NotNullable() // e.g., "Option A", "Option B"
            .WithColumn("display_order").AsCustom("INT UNSIGNED").WithDefaultValue(0)
			.WithColumn("expected_answer").AsBoolean().WithDefaultValue(false) // if true, it would be marked as correct option.
			.WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1) // 1=active, 2=inactive, 3=deleted
			.WithColumn("created_on").AsDateTime().NotNullable()
			.WithColumn("created_by").AsInt32().Nullable()
			.WithColumn("modified_on").AsDateTime().Nullable()
			.WithColumn("modified_by").AsInt32().Nullable();

			// Foreign keys
			Create.ForeignKey("fk_course_question_options_question_id")
					.FromTable("course_question_options").ForeignColumn("question_id")
					.ToTable("course_questions").PrimaryColumn("id");
		}

		public override void Down()
		{
            // The key is removed before the table, the reverse of the order Up creates them in.
            Delete.ForeignKey("fk_course_question_options_question_id").OnTable("course_question_options");
            Delete.Table("course_question_options");
		}
	}
}
