/*
 * Adds a LONGTEXT column named checks to both library_categories and library_documents on Up, and
 * drops both on Down.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250623120000)]
public class AddChecksColumnToLibraryTables : Migration
{
    public override void Up()
    {
        // The column has no default and no NOT NULL, so existing rows hold NULL.
        Execute.Sql(@"
                ALTER TABLE library_categories
                ADD COLUMN checks LONGTEXT;
            ");

        Execute.Sql(@"
                ALTER TABLE library_documents
                ADD COLUMN checks LONGTEXT;
            ");
    }

    public override void Down()
    {
        // Dropping the columns discards any text stored in them.
        Execute.Sql(@"
                ALTER TABLE library_categories
                DROP COLUMN checks;
            ");

        Execute.Sql(@"
                ALTER TABLE library_documents
                DROP COLUMN checks;
            ");
    }
}
