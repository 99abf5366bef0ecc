/*
 * Creates the FIR teams table as migration version 250803101112. It is the lowest of the three
 * versions, so the table exists before the team members table references it. Each team has a
 * required leader id and may point to an incident. The foreign key is checked only on rows where
 * incident_management_incident_id is not null. Down removes the foreign key, the leader index and
 * the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250803101112)]
    public class AddIncidentManagementFirTeamsTable : Migration
    {
        public override void Up()
        {
            // team_leader_id is indexed but has no foreign key. target_date stores a date without
            // a time, unlike the audit columns.
            Create.Table("incident_management_fir_teams")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("incident_management_incident_id").AsInt32().Nullable()
                .WithColumn("team_leader_id").AsInt32().NotNullable()
                .WithColumn("target_date").AsDate().Nullable()
                .WithColumn("remarks").AsString(500).Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable();

            // Foreign key constraints
            Create.ForeignKey("fk_fir_teams_to_incidents")
                .FromTable("incident_management_fir_teams").ForeignColumn("incident_management_incident_id")
                .ToTable("incident_management_incidents").PrimaryColumn("id");

            // Index for performance
            Create.Index("idx_fir_teams_leader")
                .OnTable("incident_management_fir_teams")
                .OnColumn("team_leader_id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_fir_teams_to_incidents").OnTable("incident_management_fir_teams");
            Delete.Index("idx_fir_teams_leader").OnTable("incident_management_fir_teams");
            // The drop fails while incident_management_fir_team_members still references this
            // table. FluentMigrator rolls back in descending version order, so that table's Down
            // runs first.
            Delete.Table("incident_management_fir_teams");
        }
    }
}
