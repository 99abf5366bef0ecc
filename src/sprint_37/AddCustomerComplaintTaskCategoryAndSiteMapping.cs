/*
 * Gives every active organisation a system-created 'Customer Complaints' task category tied to the
 * matching module row, then links those categories to each active site of that organisation. The
 * category insert must run first, because the link insert finds category ids by name. Down removes
 * the links before the categories, and only for categories marked with the System source.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37;

[Migration(260316171223)]
public class AddCustomerComplaintTaskCategoryAndSiteMapping : Migration
{
    public override void Up()
    {
        // Organisations that already have a category with this name are skipped. If no module row
        // matches 'Customer Complaints', the inner join yields nothing and no category is created.
        Execute.Sql(@"INSERT INTO task_categories
                (organisation_id, name, category_description, created_by,
                 short_code,
                 acm_module_id, created_source)
                SELECT 
                    o.id,
                    'Customer Complaints',
                    'Customer Complaints task category',
                    1,
                    'CCT',
                    om.id,
                    'System'
                FROM organisations o
                INNER JOIN organisation_modules om 
                    ON om.modules = 'Customer Complaints'
                WHERE o.status = 1
                  AND NOT EXISTS (
                      SELECT 1 FROM task_categories tc
                      WHERE tc.organisation_id = o.id
                        AND tc.name = 'Customer Complaints'
                  );            
        ");

        // Site links that already exist are skipped, so running it again adds no duplicate location rows. It
        // also links every active site to categories with this name, including ones that were
        // created earlier.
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
            WHERE tc.name = 'Customer Complaints'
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
        // Links that Up added to categories with this name but from another source are kept.
        Execute.Sql(@"
            DELETE tcl
            FROM task_category_locations tcl
            INNER JOIN task_categories tc 
                ON tc.id = tcl.task_category_id
            WHERE tc.name = 'Customer Complaints' AND tc.created_source = 'System';
        ");

        // Runs after the link delete so that no link row is left naming a removed category id.
        Execute.Sql(@"
            DELETE FROM task_categories
            WHERE name = 'Customer Complaints' AND created_source = 'System';
        ");
    }
}
