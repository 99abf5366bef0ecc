using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_18
{
    [Migration(250729140809)]
    public class AddOrgIdUserDashboardTable : Migration
    {
        public override void Up()
        {
            // NOT NULL with no default; existing dashboard rows make this fail unless the table is
            // empty.
            Alter.Table("user_dashboards")
            .AddColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable();

            // The column must match organisations.id as INT UNSIGNED for MySQL to accept the key.
            Create.ForeignKey("FK_user_dashboards_org")
                .FromTable("user_dashboards").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The key is dropped before its column, since MySQL will not drop a column a foreign
            // key still uses.
            Delete.ForeignKey("FK_user_dashboards_org").OnTable("user_dashboards");
            Delete.Column("organisation_id").FromTable("user_dashboards");
        }

    }
}
