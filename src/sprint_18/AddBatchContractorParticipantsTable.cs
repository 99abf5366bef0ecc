/*
 * Creates batch_contractor_participants, one row per contractor worker in a course batch with
 * marks, result and remarks, plus indexes on batch_id, created_by and modified_by and a cascading
 * foreign key from batch_id to course_batches.id. Down removes the key, then the indexes, then the
 * table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18
{
    [Migration(250801163005)]
    public class AddBatchContractorParticipantsTable : Migration
    {
        public override void Up()
        {
            // status is required with default 1, batch_status defaults to 0 but accepts NULL, and
            // result is a nullable boolean.
            Create.Table("batch_contractor_participants")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("batch_id").AsInt32().NotNullable()
                .WithColumn("company_name").AsString(100).Nullable()
                .WithColumn("worker_name").AsString(100).Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime).NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime).NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable()
                .WithColumn("batch_status").AsCustom("TINYINT").WithDefaultValue(0).Nullable()
                .WithColumn("emp_code").AsString(10).Nullable()
                .WithColumn("marks").AsInt32().Nullable()
                .WithColumn("result").AsBoolean().Nullable()
                .WithColumn("remarks").AsString(1024).Nullable();

            // Created before the foreign key, so MySQL can use this index for the constraint
            // rather than adding its own.
            Create.Index("idx_batch_contractor_participants_batch_id")
                .OnTable("batch_contractor_participants")
                .OnColumn("batch_id");

            Create.Index("idx_batch_contractor_participants_created_by")
                .OnTable("batch_contractor_participants")
                .OnColumn("created_by");

            Create.Index("idx_batch_contractor_participants_modified_by")
                .OnTable("batch_contractor_participants")
                .OnColumn("modified_by");

            // Cascade on delete and update: deleting course batch 7 deletes every participant with
            // batch_id 7, and changing a batch id rewrites batch_id here.
            Create.ForeignKey("fk_batch_contractor_participants_batch_id")
                .FromTable("batch_contractor_participants").ForeignColumn("batch_id")
                .ToTable("course_batches").PrimaryColumn("id")
                .OnDeleteOrUpdate(System.Data.Rule.Cascade);
        }

        public override void Down()
        {
            // The key goes first, because MySQL refuses to drop the batch_id index while a foreign
            // key still relies on it.
            Delete.ForeignKey("fk_batch_contractor_participants_batch_id").OnTable("batch_contractor_participants");
            Delete.Index("idx_batch_contractor_participants_batch_id").OnTable("batch_contractor_participants");
            Delete.Index("idx_batch_contractor_participants_created_by").OnTable("batch_contractor_participants");
            Delete.Index("idx_batch_contractor_participants_modified_by").OnTable("batch_contractor_participants");
            Delete.Table("batch_contractor_participants");
        }
    }
}
