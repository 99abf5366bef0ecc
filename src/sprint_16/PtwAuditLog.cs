using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    /// <summary>
    /// Migration to enhance the PTW history audit log by replacing the specific PTW reference 
    /// with a more generic entity tracking system. This change allows the audit log to track 
    /// history for different types of entities (PTW and PTW Setup) instead of just being 
    /// tied to permit-to-work records.
    /// </summary>
    [Migration(250624259853, TransactionBehavior.Default)]
    public class PtwAuditLog : Migration
    {
        public override void Up()
        {
            // Remove foreign key constraint from permit_to_work_id
            Delete.ForeignKey("fk_ptw_history_permit_to_work_id").OnTable("ptw_history");
            // In MySQL the foreign key needs an index on permit_to_work_id, so the index can only
            // be dropped after the key is gone; after this step entity_id can hold ids of either
            // entity kind.
            Delete.Index("permit_to_work_id").OnTable("ptw_history");

            // Add entity_type column
            Alter.Table("ptw_history")
                .AddColumn("entity_type").AsCustom("ENUM('Ptw', 'PtwSetup')").Nullable();

            // Rename permit_to_work_id to entity_id
            Rename.Column("permit_to_work_id").OnTable("ptw_history").To("entity_id");

            // Set default for existing rows
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // Every row from before this migration was a permit record, so all existing rows are
            // tagged 'Ptw'; entity_type stays nullable, so later rows get no type unless the
            // insert sets one.
            Execute.Sql("UPDATE ptw_history SET entity_type = 'Ptw';");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        /// <summary>
        /// Rolling back is only possible while every entity_id still matches a permit_to_work id,
        /// because the restored foreign key is checked against existing rows; PtwSetup rows would
        /// break it.
        /// </summary>
        public override void Down()
        {
            // Rename entity_id back to permit_to_work_id
            Rename.Column("entity_id").OnTable("ptw_history").To("permit_to_work_id");

            // Remove entity_type column
            Delete.Column("entity_type").FromTable("ptw_history");

            // The index is recreated before the key, so the key uses this named index and the two
            // stay paired for the next Up.
            Create.Index("permit_to_work_id").OnTable("ptw_history")
                .OnColumn("permit_to_work_id");
            Create.ForeignKey("fk_ptw_history_permit_to_work_id")
                .FromTable("ptw_history").ForeignColumn("permit_to_work_id").ToTable("permit_to_work").PrimaryColumn("id");
        }
    }
}
