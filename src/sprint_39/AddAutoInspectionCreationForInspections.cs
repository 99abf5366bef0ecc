using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    /// <summary>
    /// Adds a flag to inspections that defaults to false.
    /// </summary>
    [Migration(40620260649)]
    public class AddAutoInspectionCreationForInspections : Migration
    {
        private const string InspectionsTable = "inspections";
        private const string AutoInspectionCreatedColumn = "auto_inspection_created";

        public override void Up()
        {
            // NOT NULL with a default of false lets the column be added to a table that already
            // holds rows, and each of them reads as false.
            Alter.Table(InspectionsTable)
                .AddColumn(AutoInspectionCreatedColumn)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
        }

        public override void Down()
        {
            // AddAutoInspectionCreationForInspection (261004062600), whose Up skips the column this
            // one added, drops it too and rolls back first, so it may already be gone.
            if (Schema.Table(InspectionsTable).Column(AutoInspectionCreatedColumn).Exists())
            {
                Delete.Column(AutoInspectionCreatedColumn).FromTable(InspectionsTable);
            }
        }
    }
}
