/*
 * Drops the description column from fir. Down re-adds it as nullable TEXT, but it cannot restore
 * the values that were dropped.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260418185500)]
    public class RemoveDescriptionFromFirs : Migration
    {
        public override void Up()
        {
            Execute.Sql("ALTER TABLE fir DROP COLUMN description;");
        }

        public override void Down()
        {
            Execute.Sql("ALTER TABLE fir ADD COLUMN description TEXT NULL;");
        }
    }
}
