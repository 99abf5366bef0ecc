/*
 * Redefines the allowed values of attachments.entity_type, the column that tags which kind of
 * record each attachment belongs to. Each direction runs as a single SQL batch that rewrites the
 * whole ENUM definition with MODIFY COLUMN and keeps the column NOT NULL.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250812221500, TransactionBehavior.Default)]
    public class AddIncidentManagementIncidentEnum : Migration
    {
        public override void Up()
        {
            // MODIFY COLUMN replaces the ENUM list as a whole, so every value already stored in
            // attachments must appear here again. In strict SQL mode MySQL rejects the ALTER if a
            // stored value is left out; otherwise it stores the empty string for that row. MySQL
            // keeps ENUM values as 1-based indexes in list order, so the position of each name
            // also decides how rows sort by this column. For example, 'Incidents' is 1 and
            // 'TempTasks' is 28.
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
                    'Investigation',
                    'IncidentManagementIncident',
                    'IncidentManagementIncidentHistory',
                    'InvestigationHistory',
                    'BatchAttendance',
                    'TempTasks'
                ) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        /// <summary>
        /// Down sets the column to the list below. As in Up, MySQL checks every stored entity_type
        /// against that list under the active SQL mode when the ALTER runs.
        /// </summary>
        public override void Down()
        {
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
                    'Investigation',
                    'IncidentManagementIncident',
                    'IncidentManagementIncidentHistory',
                    'InvestigationHistory',
                    'BatchAttendance',
                    'TempTasks'
                ) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
