/*
 * Switches attachments.file_name to utf8mb4 with utf8mb4_unicode_ci while keeping VARCHAR(255), so
 * names can hold four-byte characters. Down returns the column to utf8 with utf8_general_ci and
 * needs every stored name to fit that three-byte set.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260213141516)]
    public class UpdateAttachmentColumnCollation : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE `attachments`
            MODIFY `file_name` VARCHAR(255)
            CHARACTER SET utf8mb4
            COLLATE utf8mb4_unicode_ci;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE `attachments`
            MODIFY `file_name` VARCHAR(255)
            CHARACTER SET utf8
            COLLATE utf8_general_ci;
        ");
        }
    }
}
