/*
 * Creates the table linking FIR teams to member ids, as migration version 250803101114. It must
 * run after version 250803101112 because its foreign key targets incident_management_fir_teams.
 * Only the team column is constrained: team_member_id is indexed but has no foreign key, so any
 * integer is accepted there. Down drops the constraint, then both indexes, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250803101114)]
    public class AddIncidentManagementFirTeamMembersTable : Migration
    {
        public override void Up()
        {
            Create.Table("incident_management_fir_team_members")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("incident_management_fir_team_id").AsInt32().NotNullable()
                .WithColumn("team_member_id").AsInt32().NotNullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable();

            // Foreign key constraints
            Create.ForeignKey("fk_fir_team_members_to_teams")
                .FromTable("incident_management_fir_team_members").ForeignColumn("incident_management_fir_team_id")
                .ToTable("incident_management_fir_teams").PrimaryColumn("id");

            // Index for performance
            Create.Index("idx_fir_team_members_team")
                .OnTable("incident_management_fir_team_members")
                .OnColumn("incident_management_fir_team_id");

            // This separate index on team_member_id serves lookups by member. No unique constraint
            // stops the same member from being added to a team twice.
            Create.Index("idx_fir_team_members_member")
                .OnTable("incident_management_fir_team_members")
                .OnColumn("team_member_id");
        }

        public override void Down()
        {
            // The constraint is removed first so that MySQL can drop idx_fir_team_members_team,
            // which the foreign key uses.
            Delete.ForeignKey("fk_fir_team_members_to_teams").OnTable("incident_management_fir_team_members");
            Delete.Index("idx_fir_team_members_team").OnTable("incident_management_fir_team_members");
            Delete.Index("idx_fir_team_members_member").OnTable("incident_management_fir_team_members");
            Delete.Table("incident_management_fir_team_members");
        }
    }
}
