using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    /// <summary>
    /// Title: Sprint_39 Milestone 3 - Add auto_inspection_created to inspections
    /// Description: Adds a flag to indicate whether inspection tasks have been auto-created for the inspection.
    /// Created By: AI
    /// DbChange/Non-DbChange: DbChange
    /// </summary>
    [Migration(261004062600)]
    public class AddAutoInspectionCreationForInspection: Migration
    {
        private const string InspectionsTable = "inspections";
        private const string AutoInspectionCreatedColumn = "auto_inspection_created";

        /// <summary>
        /// The existence check lets Up succeed when the column already exists. Down does not check,
        /// so it fails if the column is missing.
        /// </summary>
        public override void Up()
        {
            if (!Schema.Table(InspectionsTable).Column(AutoInspectionCreatedColumn).Exists())
            {
                // NotNullable with a default of false lets MySQL fill existing inspection rows
                // with false while the column is added.
                Alter.Table(InspectionsTable)
                    .AddColumn(AutoInspectionCreatedColumn)
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false);
            }
        }

        public override void Down()
        {
            Delete.Column(AutoInspectionCreatedColumn).FromTable(InspectionsTable);
        }
    }
}
