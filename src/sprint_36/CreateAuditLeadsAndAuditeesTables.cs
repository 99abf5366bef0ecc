/*
 * Creates two tables of the same shape that tie users to an audit, one for leads and one for
 * auditees. Each is keyed on the (audit_id, user_id) pair and linked by foreign key to audits.id.
 * Up then adds a nullable LONGTEXT external_audit_lead_names column to audits. Down reverses all
 * three steps and checks that each object exists before removing it, so a partly applied Up can
 * still be rolled back.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260204121530)]
    public class CreateAuditLeadsAndAuditeesTables : Migration
    {
        private const string AuditsTable = "audits";
        private const string AuditLeadsTable = "audit_leads";
        private const string AuditeesTable = "auditees";
        private const string ExternalAuditLeadNamesColumn = "external_audit_lead_names";

        /// <summary>
        /// Custom MySQL type used for every id column; the foreign keys on audit_id need audits.id
        /// to have a matching type and signedness.
        /// </summary>
        private const string IntUnsigned = "INT(10) UNSIGNED";
        /// <summary>
        /// Each table gets a non-null byte status column that defaults to 1 for rows inserted
        /// without one.
        /// </summary>
        private const string StatusColumn = "status";
        private const string AuditIdColumn = "audit_id";

        public override void Up()
        {
            // ------------------------------
            // Create audit_leads table
            // ------------------------------
            Create.Table(AuditLeadsTable)
                .WithColumn(AuditIdColumn).AsCustom(IntUnsigned).NotNullable()
                .WithColumn("user_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_by").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn(StatusColumn).AsByte().NotNullable().WithDefaultValue(1);
            // The composite primary key lets a user appear at most once per audit. Inserting the
            // same audit and user pair twice fails.
            Execute.Sql(@"
            ALTER TABLE audit_leads
            ADD CONSTRAINT pk_audit_leads
            PRIMARY KEY (audit_id, user_id);
        ");
            // Every audit_id stored here must match an existing audits.id.
            Create.ForeignKey("fk_audit_leads_audit_id")
                .FromTable(AuditLeadsTable).ForeignColumn(AuditIdColumn)
                .ToTable(AuditsTable).PrimaryColumn("id");

            // ------------------------------
            // Create auditees table
            // ------------------------------
            Create.Table(AuditeesTable)
                .WithColumn(AuditIdColumn).AsCustom(IntUnsigned).NotNullable()
                .WithColumn("user_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_by").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn(StatusColumn).AsByte().NotNullable().WithDefaultValue(1);
            Execute.Sql(@"
            ALTER TABLE auditees
            ADD CONSTRAINT pk_auditees
            PRIMARY KEY (audit_id, user_id);
        ");
            Create.ForeignKey("fk_auditees_audit_id")
                .FromTable(AuditeesTable).ForeignColumn(AuditIdColumn)
                .ToTable(AuditsTable).PrimaryColumn("id");

            // Existing audits get NULL in the new column, and so do later rows that omit it.
            Alter.Table(AuditsTable)
                .AddColumn(ExternalAuditLeadNamesColumn).AsCustom("LONGTEXT").Nullable();
        }

        /// <summary>
        /// Drops the added column first and then the two tables. Dropping a table also removes its
        /// primary and foreign keys, so no separate constraint deletes are needed.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table(AuditsTable).Column(ExternalAuditLeadNamesColumn).Exists())
            {
                Delete.Column(ExternalAuditLeadNamesColumn).FromTable(AuditsTable);
            }

            if (Schema.Table(AuditeesTable).Exists())
            {
                Delete.Table(AuditeesTable);
            }

            if (Schema.Table(AuditLeadsTable).Exists())
            {
                Delete.Table(AuditLeadsTable);
            }
        }
    }
}
