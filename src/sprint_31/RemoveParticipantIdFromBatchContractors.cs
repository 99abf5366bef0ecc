/*
 * Removes participant_id and its foreign key from batch_contractors. Checks on whether the column
 * exists let both directions run with or without the column present.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_31
{
    [Migration(251202120200)]
    public class RemoveParticipantIdFromBatchContractors : Migration
    {
        public override void Up()
        {
            if (Schema.Table("batch_contractors").Column("participant_id").Exists())
            {
                // The foreign key is dropped before the column, because the database will not drop
                // a column that a constraint still uses.
                Delete.ForeignKey("fk_batch_contractors_user")
                    .OnTable("batch_contractors");

                Delete.Column("participant_id").FromTable("batch_contractors");
            }
        }

        public override void Down()
        {
            if (!Schema.Table("batch_contractors").Column("participant_id").Exists())
            {
                // Revert: add as NULLABLE only
                Alter.Table("batch_contractors")
                    .AddColumn("participant_id")
                        .AsCustom("INT UNSIGNED")
                        .Nullable();
            }

            // The foreign key is recreated in both cases, whether Down had to re-add the column or
            // the column was already there.
            Create.ForeignKey("fk_batch_contractors_user")
                .FromTable("batch_contractors").ForeignColumn("participant_id")
                .ToTable("users").PrimaryColumn("id");
        }
    }
}
