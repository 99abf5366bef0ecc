/*
 * Adds composite indexes to inspections, inspection_assignees, inspection_tasks and
 * incident_locations, and Down drops the same eight indexes by name. Every statement is raw SQL.
 * The DROP INDEX ... ON table form is MySQL syntax, which is why each drop names its table. Down
 * drops the indexes in the same order that Up created them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260130133000)]
    public class AddIndexesToInspectionColumns : Migration
    {
        /// <summary>
        /// A composite index serves filters on its leading columns, so idx_inspections_org_status
        /// covers organisation_id alone or organisation_id with status, but not status alone.
        /// </summary>
        public override void Up()
        {
            // Inspections table indexes

            Execute.Sql(@"
                CREATE INDEX idx_inspections_org_status
                ON inspections (organisation_id, status);
            ");

            // Column order matters here: a query with asset_id equal to a value and a range on
            // created_on can use this index, but status narrows the search only when created_on is
            // also an equality.
            Execute.Sql(@"
                CREATE INDEX idx_inspections_asset_created_status
                ON inspections (asset_id, created_on, status);
            ");

            Execute.Sql(@"
                CREATE INDEX idx_inspections_site_status
                ON inspections (site_id, status);
            ");

            Execute.Sql(@"
                CREATE INDEX idx_inspections_type_status
                ON inspections (inspection_type_id, status);
            ");

            // Every other inspections index leads with a different column, so a filter on status
            // by itself needs this single-column index.
            Execute.Sql(@"
                CREATE INDEX idx_inspections_status
                ON inspections (status);
            ");

            // Inspection assignees
            Execute.Sql(@"
                CREATE INDEX idx_inspection_assignees_inspection_status
                ON inspection_assignees (inspection_id, status, assigned_to);
            ");

            // Inspection tasks
            Execute.Sql(@"
                CREATE INDEX idx_inspection_tasks_inspection
                ON inspection_tasks (inspection_id);
            ");

            // Location filters
            Execute.Sql(@"
                CREATE INDEX idx_locations_id_status_active
                ON incident_locations (id, status, is_active);
            ");
        }

        public override void Down()
        {
            // Inspections table indexes
            Execute.Sql("DROP INDEX idx_inspections_org_status ON inspections;");
            Execute.Sql("DROP INDEX idx_inspections_asset_created_status ON inspections;");
            Execute.Sql("DROP INDEX idx_inspections_site_status ON inspections;");
            Execute.Sql("DROP INDEX idx_inspections_type_status ON inspections;");
            Execute.Sql("DROP INDEX idx_inspections_status ON inspections;");

            Execute.Sql(@"
                DROP INDEX idx_inspection_assignees_inspection_status
                ON inspection_assignees;
            ");

            Execute.Sql(@"
                DROP INDEX idx_inspection_tasks_inspection
                ON inspection_tasks;
            ");

            Execute.Sql(@"
                DROP INDEX idx_locations_id_status_active
                ON incident_locations;
            ");
        }
    }
}
