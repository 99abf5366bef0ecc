/*
 * Adds an ascending index on ptw_history over entity_id, entity_type and id, creating it only when
 * absent and dropping it only when present. Because entity_id leads, the index serves lookups by
 * entity_id alone, or by entity_id and entity_type, with matching rows ordered by id.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260121908978)]
    public class AddIndexToPtwHistory : Migration
    {
        private const string TableName = "ptw_history";

        private const string IndexName =
            "idx_ptw_history_entity_type_time";

        public override void Up()
        {
            if (!Schema.Table(TableName).Index(IndexName).Exists())
            {
                Create.Index(IndexName)
                    .OnTable(TableName)
                    .OnColumn("entity_id").Ascending()
                    .OnColumn("entity_type").Ascending()
                    .OnColumn("id").Ascending();
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Index(IndexName).Exists())
            {
                Delete.Index(IndexName).OnTable(TableName);
            }
        }
    }
}
