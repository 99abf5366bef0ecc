using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Creates the audit_log_history table to store audit logs with old and new values
    /// Enables standardized audit logging across all modules
    /// </summary>
    [Migration(260217100000)]
    public class CreateAuditLogHistoryTable : Migration
    {
        /// <summary>
        /// Class comment: Index and constraint names are fixed constants so that the indexes below
        /// are created under stable names that later migrations can reference.
        /// </summary>
        private const string TableName = "audit_log_history";
        private const string ModuleIdIndex = "idx_module_entity";
        private const string OrganisationIndex = "idx_organisation";
        private const string CreatedOnIndex = "idx_created_on";
        private const string CreatedByIndex = "idx_created_by";
        /// <summary>
        /// Caps entity_type at 100 characters, so any entity type name written into this table must
        /// fit that length.
        /// </summary>
        private const int EntityTypeLength = 100;

        public override void Up()
        {
            // Create audit_log_history table
            Create.Table(TableName)
                .WithColumn("id").AsInt32().PrimaryKey().Identity().Indexed("PK_audit_log_history")
                .WithColumn("module_id").AsInt32().NotNullable() // Relevant module
                .WithColumn("entity_id").AsInt32().NotNullable() // ID of the entity being audited
                .WithColumn("entity_type").AsString(EntityTypeLength).NotNullable() // Type of entity (e.g., "Incident", "Action")
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable() // FK to organisations table
                .ForeignKey("fk_audit_log_history_org_id", "organisations", "id")
                .WithColumn("comments").AsCustom("LONGTEXT").Nullable() // Summary/comment of what changed
                .WithColumn("old_value").AsCustom("LONGTEXT").Nullable() // JSON of old values
                .WithColumn("new_value").AsCustom("LONGTEXT").Nullable() // JSON of new values
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Create indexes for common queries
            Create.Index(ModuleIdIndex)
                .OnTable(TableName)
                .OnColumn("module_id").Ascending()
                .OnColumn("entity_id").Ascending()
                .OnColumn("entity_type").Ascending();

            // Queries that filter on organisation_id use this index. It is separate from the
            // foreign key declared on the column.
            Create.Index(OrganisationIndex)
                .OnTable(TableName)
                .OnColumn("organisation_id").Ascending();

            // Stored descending so that listings of the newest entries first can read the index in
            // its natural order.
            Create.Index(CreatedOnIndex)
                .OnTable(TableName)
                .OnColumn("created_on").Descending();

            Create.Index(CreatedByIndex)
                .OnTable(TableName)
                .OnColumn("created_by").Ascending();
        }

        /// <summary>
        /// Dropping the table removes its indexes and its foreign key to organisations with it, so
        /// they need no separate delete steps. All audit rows are lost.
        /// </summary>
        public override void Down()
        {
            Delete.Table(TableName);
        }
    }
}
