/*
 * Registers a module named 'TNI Progress' by adding one row to acm_modules and one to
 * organisation_modules. Down deletes every row with that name from both tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_25;

[Migration(251008225015)]
public class AddTNIProgressModule : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
           INSERT INTO acm_modules(name, description, status)
           VALUES ('TNI Progress', 'Module for TNI Progress', '1');
        ");
        
        // The organisation_modules row links by module name rather than by id, with both flags set
        // to 0.
        Execute.Sql(@"
           INSERT INTO organisation_modules(modules, is_mandatory, is_visible)
           VALUES ('TNI Progress', 0, 0);
        ");
    }

    public override void Down()
    {
        Execute.Sql("DELETE FROM acm_modules WHERE name = 'TNI Progress'");
        Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'TNI Progress'");
    }
}
