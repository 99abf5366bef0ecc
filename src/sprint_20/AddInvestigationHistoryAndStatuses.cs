/*
 * Creates two tables and adds one column. incident_management_investigation_history holds
 * comments, and its author, creator and last editor are foreign keys to users.
 * incident_management_investigation_statuses holds per-organisation status names, and a nullable
 * status_id column is added to incident_management_investigation. No foreign key is created here
 * for the statuses table's organisation_id, created_by or modified_by, or for the new status_id.
 * Down drops the three history foreign keys, then both tables, then the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250808091817, TransactionBehavior.Default)]
    public class AddInvestigationHistoryAndStatuses : Migration
    {
        public override void Up()
        {
            // Each history row points at either an investigation or an investigation category:
            // entity_type says which, and entity_id holds its id, which may be NULL. status
            // defaults to 1, and both timestamps default to the current time when omitted.
            Create.Table("incident_management_investigation_history")
                .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
                .WithColumn("entity_id")
                .AsInt32().Nullable()
                .WithColumn("entity_type")
                .AsCustom("ENUM('Investigation', 'InvestigationCategory')")
                .NotNullable()
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("commented_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime).Nullable()
                .WithColumn("status")
                .AsCustom("TINYINT")
                .NotNullable()
                .WithDefaultValue(1);

            // commented_by and created_by are NOT NULL, so every history row must name existing
            // users for both.
            Create.ForeignKey("fk_investigation_hist_commented_by")
                .FromTable("incident_management_investigation_history")
                .ForeignColumn("commented_by")
                .ToTable("users")
                .PrimaryColumn("id");

            Create.ForeignKey("fk_investigation_hist_created_by")
             .FromTable("incident_management_investigation_history")
             .ForeignColumn("created_by")
             .ToTable("users")
             .PrimaryColumn("id");

            // modified_by is nullable, so rows that were never edited can leave it NULL without
            // breaking this key.
            Create.ForeignKey("fk_investigation_hist_modified_by")
             .FromTable("incident_management_investigation_history")
             .ForeignColumn("modified_by")
             .ToTable("users")
             .PrimaryColumn("id");

            // Create incident_management_investigation_statuses table
            Create.Table("incident_management_investigation_statuses")
                .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("past_tense_name").AsString(100).NotNullable()
                .WithColumn("position").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status")
                .AsCustom("TINYINT")
                .NotNullable()
                .WithDefaultValue(1);

            // Nullable, so existing investigation rows are left with NULL, and no foreign key ties
            // this column to incident_management_investigation_statuses.
            Alter.Table("incident_management_investigation")
               .AddColumn("status_id")
               .AsInt32()
               .Nullable();
        }

        public override void Down()
        {
            // The foreign keys are dropped before the history table they sit on.
            Delete.ForeignKey("fk_investigation_hist_commented_by").OnTable("incident_management_investigation_history");
            Delete.ForeignKey("fk_investigation_hist_created_by").OnTable("incident_management_investigation_history");
            Delete.ForeignKey("fk_investigation_hist_modified_by").OnTable("incident_management_investigation_history");
            Delete.Table("incident_management_investigation_history");
            Delete.Table("incident_management_investigation_statuses");
            Delete.Column("status_id").FromTable("incident_management_investigation");
        }
    }
}
