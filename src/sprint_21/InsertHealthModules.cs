/*
 * Registers a 'Health' module and an 'app-Health' module, plus a hidden, non-mandatory 'Health'
 * organisation module. Each insert runs only when no row with that name exists, so running it
 * again adds no duplicates.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21;

[Migration(250824121718)]
public class InsertHealthModules : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                INSERT INTO acm_modules (name, description, status)
                SELECT 'Health', 'Module for health records management', 1
                WHERE NOT EXISTS (SELECT 1 FROM acm_modules WHERE name = 'Health');

                INSERT INTO acm_modules (name, description, status)
                SELECT 'app-Health', 'Health module interface for app users', 1
                WHERE NOT EXISTS (SELECT 1 FROM acm_modules WHERE name = 'app-Health');
            ");

        Execute.Sql(@"
                INSERT INTO organisation_modules (modules, is_mandatory, is_visible)
                SELECT 'Health', 0, 0
                WHERE NOT EXISTS (SELECT 1 FROM organisation_modules WHERE modules = 'Health');
            ");
    }

    public override void Down()
    {
        // Deletes by name alone, so any matching row is removed, including one that was already
        // present before Up ran.
        Execute.Sql(@"
                DELETE FROM organisation_modules 
                WHERE modules = 'Health';
            ");

        Execute.Sql(@"
                DELETE FROM acm_modules 
                WHERE name IN ('Health', 'app-Health');
            ");
    }
}
