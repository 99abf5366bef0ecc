/*
 * Adds two nullable integer columns, visitor_user_id and person_to_visit_user_id, to
 * visitor_management; Down drops both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260713120000)]
    public class AddVisitorUserColumnsToVisitorManagement : Migration
    {
        public override void Up()
        {
            // Both columns are added in one ALTER, so existing rows get NULL in each, and no
            // constraint links them to another table.
            Execute.Sql(@"
                ALTER TABLE `visitor_management`
                ADD COLUMN `visitor_user_id` INT NULL DEFAULT NULL,
                ADD COLUMN `person_to_visit_user_id` INT NULL DEFAULT NULL;
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE `visitor_management`
                DROP COLUMN `visitor_user_id`,
                DROP COLUMN `person_to_visit_user_id`;
            ");
        }
    }
}
