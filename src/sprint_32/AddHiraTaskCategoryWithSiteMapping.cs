using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_32
{
    [Migration(251209160902)]
    public class AddHiraTaskCategoryWithSiteMapping : Migration
    {
        public override void Up()
        {
            // One HIRA category per active organisation. NOT EXISTS skips organisations that
            // already have one, so rerunning adds no duplicates. If several organisation_modules
            // rows are named HIRA, the join yields one insert per row.
            Execute.Sql(@"
                INSERT INTO task_categories
                (organisation_id, name, category_description, created_by,
                 short_code,
                 acm_module_id, created_source)
                SELECT 
                    o.id,
                    'HIRA',
                    'HIRA task category',
                    1,
                    'HIR',
                    om.id,
                    'System'
                FROM organisations o
                INNER JOIN organisation_modules om 
                    ON om.modules = 'HIRA'
                WHERE o.status = 1
                  AND NOT EXISTS (
                      SELECT 1 FROM task_categories tc
                      WHERE tc.organisation_id = o.id
                        AND tc.name = 'HIRA'
                  );
            ");

            // Every HIRA category, including ones that existed before Up, is mapped to each active
            // location of its organisation. Mappings that already exist are skipped, so a rerun adds
            // no repeated mappings.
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
            WHERE tc.name = 'HIRA'
              AND o.status = 1
              AND s.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM task_category_locations tcl
                  WHERE tcl.task_category_id = tc.id
                    AND tcl.location_id = s.id
              )
        ");
        }

        public override void Down()
        {
            // Mappings are removed before the categories they point to, so the foreign-key order
            // holds. Both deletes cover only the HIRA categories that Up inserted ('System').
            Execute.Sql(@"
                DELETE tcl
                FROM task_category_locations tcl
                INNER JOIN task_categories tc 
                    ON tc.id = tcl.task_category_id
                WHERE tc.name = 'HIRA' AND tc.created_source = 'System';
            ");
            Delete.FromTable("task_categories")
              .Row(new { name = "HIRA", created_source = "System" });
        }
    }
}
