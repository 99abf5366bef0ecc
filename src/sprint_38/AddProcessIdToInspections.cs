using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_38
{
    // Title: Add process_id to inspections
    // Description: Adds FK column to store the derived process on inspections.
    // Created By: AI
    // DbChange/Non-DbChange: DbChange
    [Migration(260326130000)]
    public class AddProcessIdToInspections: Migration
    {
        private const string TableName = "inspections";

        public override void Up()
        {
            // The column is nullable, so existing inspections keep a null process until one is
            // assigned.
            Alter.Table(TableName)
                .AddColumn("process_id").AsInt32().Nullable();

            // Any process_id that is not null must exist in process_lists.id. A process list
            // cannot be deleted while an inspection still references it.
            Create.ForeignKey("fk_inspections_process")
                .FromTable(TableName).ForeignColumn("process_id")
                .ToTable("process_lists").PrimaryColumn("id");
        }

        /// <summary>
        /// The foreign key is dropped before the column because MySQL refuses to drop a column that
        /// a constraint still uses.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey("fk_inspections_process").OnTable(TableName);
            Delete.Column("process_id").FromTable(TableName);
        }
    }
}
