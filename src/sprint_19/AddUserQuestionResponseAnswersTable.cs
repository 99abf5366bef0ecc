using System;
using System.Data;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Migration to create user_question_response_answers table for storing individual answers within a user response.
    /// Each row represents an answer to a specific option/choice in a question.
    /// </summary>
    [Migration(250730123600)]
    public class AddUserQuestionResponseAnswersTable : Migration
    {
        /// <summary>
        /// Applies the migration: creates user_question_response_answers table with appropriate constraints/indexes.
        /// </summary>
        public override void Up()
        {
            // response_id is INT UNSIGNED to match user_question_responses.id, as MySQL requires
            // for a foreign key. option_id is nullable, so an answer row can exist with no
            // selected option. MySQL does not check the foreign key for a NULL option_id.
            Create.Table("user_question_response_answers")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity() // Unique ID for each answer
                .WithColumn("response_id").AsCustom("INT UNSIGNED").NotNullable() // FK: user_question_responses
                .WithColumn("option_id").AsCustom("INT UNSIGNED").Nullable() // FK: course_question_options (selected answer/option)
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable() // User who recorded the response
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable(); // User who last updated

            // Foreign key: response_id references user_question_responses(id)
            Create.ForeignKey("fk_user_question_responses_answers_response_id")
                .FromTable("user_question_response_answers")
                .ForeignColumn("response_id")
                .ToTable("user_question_responses")
                .PrimaryColumn("id")
                .OnDelete(System.Data.Rule.Cascade);

            // Foreign key: option_id references course_question_options(id)
            Create.ForeignKey("fk_user_question_response_answers_option_id")
                .FromTable("user_question_response_answers")
                .ForeignColumn("option_id")
                .ToTable("course_question_options")
                .PrimaryColumn("id")
                .OnDelete(System.Data.Rule.Cascade);

            // Indexes for query performance
            Create.Index("idx_user_question_response_answers_response_id")
                .OnTable("user_question_response_answers")
                .OnColumn("response_id");

            // This index serves queries that count or find answers by the option chosen.
            Create.Index("idx_user_question_response_answers_option_id")
                .OnTable("user_question_response_answers")
                .OnColumn("option_id");
        }

        /// <summary>
        /// Rolls back the migration: drops indexes, foreign keys and the user_question_response_answers table.
        /// </summary>
        public override void Down()
        {
            // Foreign keys and then the indexes they rest on are dropped before the table. This
            // removes the objects created in Up.
            Delete.ForeignKey("fk_user_question_responses_answers_response_id").OnTable("user_question_response_answers");
            Delete.ForeignKey("fk_user_question_response_answers_option_id").OnTable("user_question_response_answers");
            Delete.Index("idx_user_question_response_answers_response_id").OnTable("user_question_response_answers");
            Delete.Index("idx_user_question_response_answers_option_id").OnTable("user_question_response_answers");
            Delete.Table("user_question_response_answers");
        }
    }
}
