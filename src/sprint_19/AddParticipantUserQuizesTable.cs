/*
 * Creates participant_user_quizes, where each row holds a participant's PreTraining or
 * PostTraining quiz for a batch and course, along with its scores. Up then adds foreign keys to
 * courses and course_batches and indexes on course_id, batch_id and participant_id. Down drops the
 * three indexes, then the two foreign keys, then the table.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(25073011570L)]
    public class AddParticipantUserQuizesTable : Migration
    {
        public override void Up()
        {
            // quiz_type accepts only the two ENUM values. total_marks and
            // total_marks_in_percentage stay null until they are filled in. DECIMAL(12,9) leaves
            // three digits before the point, so 100 is stored as 100.000000000 and the largest
            // value is 999.999999999.
            Create.Table("participant_user_quizes")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("quiz_uid").AsString(255).NotNullable()
                .WithColumn("participant_id").AsCustom("INT UNSIGNED").NotNullable() 
                .WithColumn("quiz_type").AsCustom("ENUM('PreTraining','PostTraining')").NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("batch_id").AsInt32().NotNullable()
                .WithColumn("course_id").AsInt32().NotNullable()
                .WithColumn("total_marks").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("total_marks_in_percentage").AsCustom("DECIMAL(12,9)").Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1)
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable();

            Create.ForeignKey("fk_participant_user_quizes_course_id")
                .FromTable("participant_user_quizes").ForeignColumn("course_id")
                .ToTable("courses").PrimaryColumn("id");
            Create.ForeignKey("fk_participant_user_quizes_batch_id")
                .FromTable("participant_user_quizes").ForeignColumn("batch_id").ToTable("course_batches").PrimaryColumn("id");

            Create.Index("idx_participant_user_quizes_course_id").OnTable("participant_user_quizes").OnColumn("course_id");
            Create.Index("idx_participant_user_quizes_batch_id").OnTable("participant_user_quizes").OnColumn("batch_id");
            // participant_id gets an index here but no foreign key, unlike course_id and batch_id.
            Create.Index("idx_participant_user_quizes_participant_id").OnTable("participant_user_quizes").OnColumn("participant_id");
        }

        public override void Down()
        {
            Delete.Index("idx_participant_user_quizes_course_id").OnTable("participant_user_quizes");
            Delete.Index("idx_participant_user_quizes_batch_id").OnTable("participant_user_quizes");
            Delete.Index("idx_participant_user_quizes_participant_id").OnTable("participant_user_quizes");
        
            Delete.ForeignKey("fk_participant_user_quizes_course_id").OnTable("participant_user_quizes");
            Delete.ForeignKey("fk_participant_user_quizes_batch_id").OnTable("participant_user_quizes");
            Delete.Table("participant_user_quizes");
        }
    }
}
