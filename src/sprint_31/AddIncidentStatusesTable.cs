/*
 * Creates an incidents status table scoped to each organisation and links three existing tables to
 * it. Up builds incident_statuses with three composite indexes, then adds a nullable
 * incident_status_id column and a matching foreign key to incident_history, incidents and
 * incident_status_users, and makes the enum column incidents.incident_status nullable. Down drops
 * each foreign key before its column, then the indexes, then the table, so no constraint still
 * points at incident_statuses when it is dropped.
 */
using FluentMigrator;
using System.Data;

namespace IncidentReporter.Migrations.Migrations.sprint_31
{
    [Migration(251125121002)]
    public class AddIncidentStatusesTable : Migration
    {
        public override void Up()
        {
            // status is a byte that defaults to 1, and both timestamps default to the database's
            // current time. Of the audit columns, only modified_by may be NULL.
            Create.Table("incident_statuses")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("position").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Each index leads with organisation_id, so queries scoped to one organisation can use
            // it. None of them is unique, so the schema allows two statuses with the same name or
            // position in one organisation.
            Create.Index("idx_incident_statuses_org_name")
                .OnTable("incident_statuses")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("name").Ascending();

            Create.Index("idx_incident_statuses_org_position")
                .OnTable("incident_statuses")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("position").Ascending();

            Create.Index("idx_incident_statuses_org_status")
                .OnTable("incident_statuses")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("status").Ascending();

            // The column is nullable so that existing history rows stay valid without a status id.
            Alter.Table("incident_history")
                .AddColumn("incident_status_id").AsInt32().Nullable();

            // Rule.None attaches no cascade or set-null action, so deleting or renumbering a
            // status never changes referencing rows.
            Create.ForeignKey("fk_incident_history_incident_status_id")
                .FromTable("incident_history").ForeignColumn("incident_status_id")
                .ToTable("incident_statuses").PrimaryColumn("id")
                .OnDeleteOrUpdate(Rule.None);

            // The enum keeps its seven values but now accepts NULL, so an incident can carry only
            // incident_status_id.
            Alter.Table("incidents")
                .AlterColumn("incident_status")
                .AsCustom("ENUM('Open','Resolved','Closed','Assigned','Rejected','Validated','ExtensionRequested')")
                .Nullable();

            Alter.Table("incidents")
                .AddColumn("incident_status_id").AsInt32().Nullable();

            Create.ForeignKey("fk_incidents_incident_status_id")
                .FromTable("incidents").ForeignColumn("incident_status_id")
                .ToTable("incident_statuses").PrimaryColumn("id")
                .OnDeleteOrUpdate(Rule.None);

            Alter.Table("incident_status_users")
                .AddColumn("incident_status_id").AsInt32().Nullable();

            Create.ForeignKey("fk_incident_status_users_incident_status_id")
                .FromTable("incident_status_users").ForeignColumn("incident_status_id")
                .ToTable("incident_statuses").PrimaryColumn("id")
                .OnDeleteOrUpdate(Rule.None);
        }

        /// <summary>
        /// Each foreign key must be removed before its column can be dropped.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey("fk_incident_history_incident_status_id").OnTable("incident_history");
            Delete.Column("incident_status_id").FromTable("incident_history");

            Delete.ForeignKey("fk_incidents_incident_status_id").OnTable("incidents");
            Delete.Column("incident_status_id").FromTable("incidents");

            Delete.ForeignKey("fk_incident_status_users_incident_status_id").OnTable("incident_status_users");
            Delete.Column("incident_status_id").FromTable("incident_status_users");

            // The indexes are removed by name before the table itself is dropped.
            Delete.Index("idx_incident_statuses_org_name").OnTable("incident_statuses");
            Delete.Index("idx_incident_statuses_org_position").OnTable("incident_statuses");
            Delete.Index("idx_incident_statuses_org_status").OnTable("incident_statuses");

            Delete.Table("incident_statuses");
        }
    }
}
