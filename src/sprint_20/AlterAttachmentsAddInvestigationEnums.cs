/*
 * Adds 'Investigation' to the allowed values of attachments.entity_type, so attachment rows can
 * name investigations. Down restores the list without it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number and records each
    /// one once it has been applied.
    /// </summary>
    [Migration(250808101218, TransactionBehavior.Default)]
    public class AlterAttachmentsAddInvestigationEnums : Migration
    {
        public override void Up()
        {
            // MODIFY COLUMN replaces the whole column definition, so every existing enum value has
            // to be listed again, along with NOT NULL; any value left out would no longer be
            // allowed. 'Investigation' is appended at the end, so the earlier values keep their
            // positions in the list.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE attachments
                MODIFY COLUMN entity_type ENUM(
                    'Incidents',
                    'Divisions',
                    'Organisations',
                    'IncidentHistory',
                    'Assets',
                    'Notifications',
                    'IncidentLocations',
                    'AssetAssociatedDocuments',
                    'SitesAssociatedDocuments',
                    'UserAssociatedDocuments',
                    'Contractors',
                    'ContractorAssociatedAttachments',
                    'InspectionTypeAssociatedDocuments',
                    'Tasks',
                    'TaskHistory',
                    'Inspections',
                    'InspectionHistory',
                    'TaskCategoryAssociatedDocuments',
                    'RiskAssessments',
                    'RiskAssessmentHistory',
                    'MocHistory',
                    'AuditHistory',
                    'Investigation'
                ) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            // Matches Up's list exactly, minus 'Investigation'; attachment rows already set to
            // 'Investigation' are not changed before the column is redefined.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE attachments
                MODIFY COLUMN entity_type ENUM(
                    'Incidents',
                    'Divisions',
                    'Organisations',
                    'IncidentHistory',
                    'Assets',
                    'Notifications',
                    'IncidentLocations',
                    'AssetAssociatedDocuments',
                    'SitesAssociatedDocuments',
                    'UserAssociatedDocuments',
                    'Contractors',
                    'ContractorAssociatedAttachments',
                    'InspectionTypeAssociatedDocuments',
                    'Tasks',
                    'TaskHistory',
                    'Inspections',
                    'InspectionHistory',
                    'TaskCategoryAssociatedDocuments',
                    'RiskAssessments',
                    'RiskAssessmentHistory',
                    'MocHistory',
                    'AuditHistory'
                ) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
