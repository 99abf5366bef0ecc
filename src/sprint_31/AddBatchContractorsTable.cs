/*
 * Creates batch_contractors, which links a course_batches row to a ptw_companies row and a
 * participant user, with a foreign key for each link.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_31
{
    [Migration(251201120100)]
    public class AddBatchContractorsTable : Migration
    {
        public override void Up()
        {
            // All three link columns are required. batch_id is INT while the other two are INT
            // UNSIGNED, and each must match the type of the id it references for the foreign keys
            // to be created.
            Create.Table("batch_contractors")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("batch_id").AsInt32().NotNullable()
                .WithColumn("ptw_company_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("participant_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.ForeignKey("fk_batch_contractors_course_batch")
                .FromTable("batch_contractors").ForeignColumn("batch_id")
                .ToTable("course_batches").PrimaryColumn("id");

            Create.ForeignKey("fk_batch_contractors_company")
                .FromTable("batch_contractors").ForeignColumn("ptw_company_id")
                .ToTable("ptw_companies").PrimaryColumn("id");

            // RemoveParticipantIdFromBatchContractors deletes and recreates this constraint by the
            // name fk_batch_contractors_user, so the names must stay identical.
            Create.ForeignKey("fk_batch_contractors_user")
                .FromTable("batch_contractors").ForeignColumn("participant_id")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.Table("batch_contractors");
        }
    }
}
