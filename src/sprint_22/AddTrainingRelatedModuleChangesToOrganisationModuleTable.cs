/*
 * Renames the Training entry in organisation_modules to Courses and inserts four more module rows,
 * each neither mandatory nor visible. Down reverses both changes. Safe-update mode is switched off
 * around the statements so that UPDATE and DELETE may filter on the modules column rather than on
 * a key, and then switched back on.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250919095515, TransactionBehavior.Default)]
    public class AddTrainingRelatedModuleChangesToOrganisationModuleTable : Migration
    {
        public override void Up()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
           UPDATE organisation_modules set modules = 'Courses' where modules = 'Training';

           INSERT INTO organisation_modules(modules, is_mandatory, is_visible)
           VALUES
           ('Training register', 0, 0),
           ('My training', 0, 0),
           ('TNI', 0, 0),
           ('Training report', 0, 0);
        ");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Down renames every Courses row back, including any that existed before Up ran. Each
            // DELETE below removes all rows with that name, not only the ones Up inserted.
            Execute.Sql("UPDATE organisation_modules set modules = 'Training' where modules = 'Courses';");
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Training register'");
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'My training'");
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'TNI'");
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Training report'");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }

}
