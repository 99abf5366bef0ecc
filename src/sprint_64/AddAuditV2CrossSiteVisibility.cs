/*
 * Adds the visibility flag column and a seven-column index to module_record_associations, each
 * only when it is absent. Down removes the index first and then the column, each only when
 * present, so either direction can run again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    /// <summary>
    /// Cross-site inspection. Adds:
    /// <list type="bullet">
    ///     <item>
    ///         An <c>allow_cross_site_visibility</c> flag to
    ///         <c>module_record_associations</c> (off by default).
    ///     </item>
    ///     <item>
    ///         A composite access index on <c>module_record_associations</c> supporting
    ///         the cross-site user audit access lookup.
    ///     </item>
    /// </list>
    /// </summary>
    [Migration(261203120000)]
    public class AddAuditV2CrossSiteVisibility : Migration
    {
        private const string RecordAssociationsTable = "module_record_associations";
        private const string VisibilityColumn = "allow_cross_site_visibility";
        private const string AccessIndex = "idx_mra_user_audit_access";

        public override void Up()
        {
            if (!Schema.Table(RecordAssociationsTable).Column(VisibilityColumn).Exists())
            {
                Alter.Table(RecordAssociationsTable)
                    .AddColumn(VisibilityColumn)
                    .AsCustom("TINYINT")
                    .NotNullable()
                    .WithDefaultValue(0);
            }

            if (!Schema.Table(RecordAssociationsTable).Index(AccessIndex).Exists())
            {
                // The index name written in this SQL must equal AccessIndex, or the existence
                // check above will never find it and a rerun will try to create it again.
                // organisation_id, source_module_id and target_module_id lead the key, so lookups
                // that filter on those leading columns can use the index.
                Execute.Sql(@"CREATE INDEX idx_mra_user_audit_access ON module_record_associations
                (organisation_id, source_module_id, target_module_id, target_record_id,
                 status, source_record_id, association_config_id)");
            }
        }

        public override void Down()
        {
            if (Schema.Table(RecordAssociationsTable).Index(AccessIndex).Exists())
            {
                // Dropped through the fluent API by name, the same name that the raw SQL created.
                Delete.Index(AccessIndex).OnTable(RecordAssociationsTable);
            }

            if (Schema.Table(RecordAssociationsTable).Column(VisibilityColumn).Exists())
            {
                Delete.Column(VisibilityColumn).FromTable(RecordAssociationsTable);
            }
        }
    }
}
