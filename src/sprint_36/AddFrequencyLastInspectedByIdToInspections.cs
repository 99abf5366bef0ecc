/*
 * Adds two nullable columns to the inspections table and removes them on rollback. The frequency
 * enum is written as raw MySQL because its list of values is part of the column type, while
 * last_inspected_by_id goes through the fluent builder. Both columns are nullable, so existing
 * rows stay valid with NULL in them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260128124500)]
    public class AddFrequencyLastInspectedByIdToInspections : Migration
    {
        private const string InspectionsTable = "inspections";
        private const string ColumnFrequency = "frequency";
        private const string ColumnLastInspectedById = "last_inspected_by_id";

        public override void Up()
        {
            //Add frequency column
            Execute.Sql(@"
                ALTER TABLE inspections
                ADD COLUMN frequency ENUM(
                    'Daily',
                    'Weekly',
                    'Monthly',
                    'Quarterly',
                    'HalfYearly',
                    'Yearly'
                ) NULL;
            ");

            Alter.Table(InspectionsTable)
                .AddColumn(ColumnLastInspectedById)
                .AsInt32()
                .Nullable();
        }

        public override void Down()
        {
            // Each drop is guarded by an existence check, so Down still completes if either column
            // is already gone.
            if (Schema.Table(InspectionsTable).Column(ColumnLastInspectedById).Exists())
            {
                Delete.Column(ColumnLastInspectedById).FromTable(InspectionsTable);
            }

            if (Schema.Table(InspectionsTable).Column(ColumnFrequency).Exists())
            {
                Delete.Column(ColumnFrequency).FromTable(InspectionsTable);
            }
        }
    }
}
