/*
 * Adds a required integer position column to organisation_modules, and Down removes it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
  [Migration(250901184000)]
    public class AddPositionColumnInOrganisationModules : Migration
    {
        public override void Up()
        {
            // The default of 0 fills the column for existing rows, so adding NOT NULL does not
            // fail on a populated table.
            Alter.Table("organisation_modules")
                .AddColumn("position").AsInt32().NotNullable().WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("position").FromTable("organisation_modules");
        }
    }
}
