/*
 * Drops the foreign key from safety_kaizen_history.entity_id to safety_kaizen_requests.id, then
 * the index on entity_id, checking each one first so Up still works when either is absent. Down
 * recreates both without checks.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251023114500)]
    public class RemoveFKSafetyKaizenHistory : Migration
    {
        public override void Up()
        {
            // The key is removed before the index because MySQL refuses to drop an index that a
            // foreign key still uses.
            if (Schema.Table("safety_kaizen_history").Constraint("fk_sks_history_entity_safetykaizen").Exists())
            {
                Delete.ForeignKey("fk_sks_history_entity_safetykaizen")
                    .OnTable("safety_kaizen_history");
            }

            if (Schema.Table("safety_kaizen_history").Index("idx_sks_history_entity_id").Exists())
            {
                Delete.Index("idx_sks_history_entity_id")
                    .OnTable("safety_kaizen_history");
            }
        }

        public override void Down()
        {
            // Recreating the key fails if any history row has an entity_id with no matching
            // safety_kaizen_requests.id.
            Create.ForeignKey("fk_sks_history_entity_safetykaizen")
                .FromTable("safety_kaizen_history").ForeignColumn("entity_id")
                .ToTable("safety_kaizen_requests").PrimaryColumn("id");

            Create.Index("idx_sks_history_entity_id")
                .OnTable("safety_kaizen_history").OnColumn("entity_id").Ascending();
        }
    }
}
