/*
 * Adds a nullable organisation_id column to user_dashboards and links it to organisations.id by
 * foreign key; Down drops the key before the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18
{
    [Migration(250729140809)]
    public class AddOrgIdUserDashboardTable : Migration
    {
        public override void Up()
        {
            // Nullable with no default, so existing dashboard rows are kept without an organisation.
            Alter.Table("user_dashboards")
            .AddColumn("organisation_id").AsCustom("INT UNSIGNED").Nullable();

            // NULL organisation_id values pass the constraint; any other value must match an
            // existing organisations id.
            Create.ForeignKey("FK_user_dashboards_org")
                .FromTable("user_dashboards").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("FK_user_dashboards_org").OnTable("user_dashboards");
            Delete.Column("organisation_id").FromTable("user_dashboards");
        }

    }
}
