/*
 * Redefines the entity_type column of the attachments table as a MySQL ENUM so that attachment
 * rows can carry the value 'ActionTrackers'. Up restates the full value list with 'ActionTrackers'
 * appended at the end. Down restates a shorter list that ends at 'SafetyKaizenHistory', so it also
 * lacks 'EsgPurchase', 'AssetHistory', 'HealthHistory' and 'PeriodicHealthCheckupHistory'.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    /// <summary>
    /// The version sets this migration's place among the others: it runs after 260418185500 and
    /// before 260419112205. FluentMigrator records it once it is applied, so Up is not repeated.
    /// </summary>
    [Migration(260418224433)]
    public class AddActionTrackerAttachmentEnum : Migration
    {
        public override void Up()
        {
            // CHANGE COLUMN replaces the whole column definition, so every existing value and NOT
            // NULL must be restated; leaving out NOT NULL here would make the column nullable.
            // Appending the new value at the end keeps the stored index of every earlier value
            // unchanged.
            Execute.Sql(@"
                ALTER TABLE `attachments`
                CHANGE COLUMN `entity_type` `entity_type`
                ENUM(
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
                    'TempTasks',
                    'WorkPermit',
                    'WorkPermitHistory',
                    'SafetyKaizenHistory',
                    'EsgPurchase',
                    'AssetHistory',
                    'HealthHistory',
                    'PeriodicHealthCheckupHistory',
                    'ActionTrackers'
                ) NOT NULL;
            ");
        }

        /// <summary>
        /// Rows whose entity_type is one of the five values missing from this list must be changed
        /// or deleted before rolling back. In strict SQL mode, MySQL rejects the ALTER while such
        /// rows exist.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE `attachments`
                CHANGE COLUMN `entity_type` `entity_type`
                ENUM(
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
                    'TempTasks',
                    'WorkPermit',
                    'WorkPermitHistory',
                    'SafetyKaizenHistory'
                ) NOT NULL;
            ");
        }
    }
}
