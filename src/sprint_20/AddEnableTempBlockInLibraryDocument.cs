/*
 * Adds a NOT NULL enable_temp_block flag to library_documents, placed right after the checks
 * column. The default of 0 fills every existing row, so all documents start with the flag off.
 * Down drops the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250818123908, TransactionBehavior.Default)]
    public class AddEnableTempBlockInLibraryDocument : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE `library_documents` 
                ADD COLUMN `enable_temp_block` TINYINT(1) NOT NULL DEFAULT '0' AFTER `checks`;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE `library_documents` 
                DROP COLUMN `enable_temp_block`;
            ");
        }
    }
}
