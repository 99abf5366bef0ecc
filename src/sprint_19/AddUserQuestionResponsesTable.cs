using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// Migration to create user_question_responses table for storing user responses to quiz questions.
    /// Each row represents a response to a single question by a participant in a quiz.
    /// </summary>
    [Migration(250730115801)]
    public class AddUserQuestionResponsesTable : Migration
    {
        /// <summary>
        /// Applies the migration: creates user_question_responses table and sets up foreign keys/indexes
        /// </summary>
        public override void Up()
        {
            // The id is INT UNSIGNED because response_id in user_question_response_answers is INT
            // UNSIGNED and references it. MySQL requires a foreign key column and its referenced
            // column to have the same type and signedness.
            Create.Table("user_question_responses")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity() // Unique ID for each response
                .WithColumn("participant_id").AsInt32().NotNullable() // User who responded
                .WithColumn("participant_quiz_id").AsCustom("INT UNSIGNED").NotNullable() // Reference to participant_user_quizes
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime) // Timestamp of response
                .WithColumn("created_by").AsInt32().NotNullable() // User ID who recorded response
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime) // Last updated
                .WithColumn("modified_by").AsInt32().Nullable(); // User ID who last updated

            // Cascade delete means that removing a participant_user_quizes row removes its
            // responses. Through the cascade on user_question_response_answers, it also removes
            // their answers.
            Create.ForeignKey("fk_user_question_responses")
                .FromTable("user_question_responses")
                .ForeignColumn("participant_quiz_id")
                .ToTable("participant_user_quizes")
                .PrimaryColumn("id")
                .OnDelete(System.Data.Rule.Cascade);

            // This index covers lookups of all responses for one participant quiz.
            Create.Index("idx_user_question_responses_participant_quiz_id")
                .OnTable("user_question_responses")
                .OnColumn("participant_quiz_id");
        }

        /// <summary>
        /// Rolls back the migration: drops user_question_responses table and indexes
        /// </summary>
        public override void Down()
        {
            // The index and foreign key are named explicitly before the table is dropped, so
            // rollback removes every object that Up created.
            Delete.ForeignKey("fk_user_question_responses").OnTable("user_question_responses");
            Delete.Index("idx_user_question_responses_participant_quiz_id").OnTable("user_question_responses");
            Delete.Table("user_question_responses");
        }
    }
}
