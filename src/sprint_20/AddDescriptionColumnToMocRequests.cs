/*
 * Adds an optional description column of up to 1000 characters to moc_requests using raw MySQL.
 * Existing rows get NULL, and Down drops the column with its contents.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250818145300, TransactionBehavior.Default)]
    public class AddDescriptionColumnToMocRequests : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE moc_requests
                ADD COLUMN description VARCHAR(1000) NULL;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE moc_requests
                DROP COLUMN description;
            ");
        }
    }
}
