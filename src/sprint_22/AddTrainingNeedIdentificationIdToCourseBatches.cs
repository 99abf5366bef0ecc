/*
 * Links course batches to a training need identification record through a new nullable foreign key
 * column, so existing batches get NULL. Down removes the key before the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250909153000, TransactionBehavior.Default)]
    public class AddTrainingNeedIdentificationIdToCourseBatches : Migration
    {
        public override void Up()
        {
            Alter.Table("course_batches")
                .AddColumn("training_need_identification_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumnDescription("Reference to training_need_identification table (nullable)");

            Create.ForeignKey("fk_course_batches_tni")
                .FromTable("course_batches").ForeignColumn("training_need_identification_id")
                .ToTable("training_need_identification").PrimaryColumn("id");
        }

        public override void Down()
        {
            // MySQL will not drop a column that a foreign key still uses, so the key must be
            // removed first.
            Delete.ForeignKey("fk_course_batches_tni").OnTable("course_batches");
            Delete.Column("training_need_identification_id").FromTable("course_batches");
        }
    }
}
