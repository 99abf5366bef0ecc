/*
 * Adds a free-text location column to departments, right after name, and drops it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(2507021703002)]
    public class AddLocationColumnInDepartments : Migration
    {
        public override void Up()
        {
            // SQL_SAFE_UPDATES is switched off, then set to 1 rather than restored, so the session
            // always ends with safe updates on.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                
                ALTER TABLE departments
                ADD COLUMN location TEXT AFTER name;
                
                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            // Dropping the column discards every stored location value.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;
                
                ALTER TABLE departments
                DROP COLUMN location;
                
                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
