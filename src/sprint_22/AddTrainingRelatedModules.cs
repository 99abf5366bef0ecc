/*
 * Mirrors the training module changes in acm_modules. The row with id 13 is renamed to Courses,
 * and four modules with status '1' are inserted. Down restores the old name and description and
 * deletes the four rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250918134510, TransactionBehavior.Default)]
    public class AddTrainingRelatedModules : Migration
    {
        public override void Up()
        {
            // Up leaves safe-update mode unchanged. Its UPDATE filters on id, and the INSERT has
            // no WHERE clause.
            Execute.Sql(@"
           UPDATE acm_modules set name = 'Courses', description = 'Module for Courses' where id = 13;

           INSERT INTO acm_modules(name, description, status)
           VALUES
           ('Training register', 'Module for Training register', '1'),
           ('My training', 'Module for My training', '1'),
           ('TNI', 'Module for TNI', '1'),
           ('Training report', 'Module for Training report', '1');
        ");
        }

        public override void Down()
        {
            // Safe-update mode is switched off because the deletes below filter on name. Each one
            // removes every row with that name, including rows that were present before Up.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql("UPDATE acm_modules set name = 'Training', description = 'Module for Training' where id = 13;");
            Execute.Sql("DELETE FROM acm_modules WHERE name = 'Training register'");
            Execute.Sql("DELETE FROM acm_modules WHERE name = 'My training'");
            Execute.Sql("DELETE FROM acm_modules WHERE name = 'TNI'");
            Execute.Sql("DELETE FROM acm_modules WHERE name = 'Training report'");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }

}
