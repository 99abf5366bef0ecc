/*
 * Adds 'PpeComment' as an allowed entity_type value on ppe_issue_attachments using raw MySQL, and
 * keeps the column nullable with a NULL default. Down narrows the enum back to 'PPEIssue' and
 * 'PPEItem'.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(251216001748)]
    public sealed class AddPpeCommentInPpeHistoryTable : Migration
    {
        private const string TablePpeIssueAttachments = "ppe_issue_attachments";
        private const string ColumnEntityType = "entity_type";

        private const string EnumEntityTypeUp =
            "ENUM('PPEIssue', 'PPEItem', 'PpeComment')";

        private const string EnumEntityTypeDown =
            "ENUM('PPEIssue', 'PPEItem')";

        public override void Up()
        {
            // CHANGE COLUMN restates the whole column definition, so the NULL and DEFAULT NULL
            // parts must be repeated here or the column would lose them.
            Execute.Sql($@"
                ALTER TABLE `{TablePpeIssueAttachments}`
                CHANGE COLUMN `{ColumnEntityType}` `{ColumnEntityType}`
                {EnumEntityTypeUp} NULL DEFAULT NULL;
            ");
        }

        public override void Down()
        {
            Execute.Sql($@"
                ALTER TABLE `{TablePpeIssueAttachments}`
                CHANGE COLUMN `{ColumnEntityType}` `{ColumnEntityType}`
                {EnumEntityTypeDown} NULL DEFAULT NULL;
            ");
        }
    }
}
