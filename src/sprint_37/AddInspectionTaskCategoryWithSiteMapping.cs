/*
 * Gives every active organisation an 'Inspections' task category and maps that category to each of
 * the organisation's active sites. Both inserts are guarded by NOT EXISTS, so rerunning Up adds
 * only what is missing. The second step depends on the first because it reads the categories the
 * first step created.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260220150510)]
    public class AddInspectionTaskCategoryWithSiteMapping : Migration
    {
        /// <summary>
        /// The category insert inner-joins the organisation_modules row named 'Inspections' and
        /// stores its id as acm_module_id, so without such a row no categories are inserted. The
        /// mapping step matches every category named 'Inspections', whatever its created_source.
        /// Example: an active organisation with three active sites gets one category and three
        /// task_category_locations rows.
        /// </summary>
        public override void Up()
        {
            // 1. Insert Inspections into task_categories
            Execute.Sql(@"
                INSERT INTO task_categories
                (organisation_id, name, category_description, created_by,
                 short_code,
                 acm_module_id, created_source)
                SELECT 
                    o.id,
                    'Inspections',
                    'Inspection task category',
                    1,
                    'INS',
                    om.id,
                    'System'
                FROM organisations o
                INNER JOIN organisation_modules om 
                    ON om.modules = 'Inspections'
                WHERE o.status = 1
                  AND NOT EXISTS (
                      SELECT 1 FROM task_categories tc
                      WHERE tc.organisation_id = o.id
                        AND tc.name = 'Inspections'
                  );
            ");

            // 2. Insert into task_category_locations (many-to-many mapping)
            Execute.Sql(@"
            INSERT INTO task_category_locations
            (task_category_id, location_id, created_on)
            SELECT 
                tc.id,
                s.id,
                UTC_TIMESTAMP()
            FROM task_categories tc
            INNER JOIN organisations o ON o.id = tc.organisation_id
            INNER JOIN incident_locations s ON s.organisation_id = o.id
            WHERE tc.name = 'Inspections'
              AND o.status = 1
              AND s.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM task_category_locations tcl
                  WHERE tcl.task_category_id = tc.id
                    AND tcl.location_id = s.id
              )
        ");
        }

        /// <summary>
        /// Removes the mappings before the categories they point to, then deletes the Inspections
        /// categories that Up inserted (created_source 'System').
        /// </summary>
        public override void Down()
        {
            // The join limits this delete to mappings of System categories, so mappings that Up
            // added to user-created Inspections categories remain.
            Execute.Sql(@"
                DELETE tcl
                FROM task_category_locations tcl
                INNER JOIN task_categories tc 
                    ON tc.id = tcl.task_category_id
                WHERE tc.name = 'Inspections' AND tc.created_source = 'System';
            ");

            // Inspections categories that users created before Up ran are kept.
            Delete.FromTable("task_categories")
                .Row(new { name = "Inspections", created_source = "System" });
        }
    }
}
