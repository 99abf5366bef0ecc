using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_61
{
    /// <summary>
    /// Adds a permit_all_companies toggle on incident locations. Defaults to 0 so
    /// existing locations keep their current behaviour.
    /// </summary>
    [Migration(261021090000)]
    public class AddPermitAllCompaniesToIncidentLocations : Migration
    {
        /// <summary>
        /// NOT NULL with default 0 fills every existing row with 0 during the ALTER, so no backfill
        /// is needed.
        /// </summary>
        public override void Up()
        {
            Alter.Table("incident_locations")
                .AddColumn("permit_all_companies").AsInt32().NotNullable().WithDefaultValue(0);
        }

        /// <summary>
        /// Dropping the column throws away any per-location value set to 1; running Up again
        /// restores 0 everywhere.
        /// </summary>
        public override void Down()
        {
            Delete.Column("permit_all_companies").FromTable("incident_locations");
        }
    }
}
