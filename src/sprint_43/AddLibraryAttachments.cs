/*
 * Redefines the entity_type enum on attachments: Up appends 'LibraryV2' to the allowed values, and
 * Down restores the list without it. MySQL's CHANGE COLUMN repeats the column name because the
 * same clause can also rename; here the name stays the same and only the type changes.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260518131415)]
    public class AddLibraryAttachments : Migration
    {
        public override void Up()
        {
            // The full list has to be restated, since MySQL replaces the whole enum definition.
            // 'LibraryV2' goes last so every earlier value keeps its position; MySQL stores enum
            // values by that position, so adding at the end leaves stored rows unchanged. NOT NULL
            // is repeated because CHANGE COLUMN drops any attribute that is not written again.
            Execute.Sql(@"
            ALTER TABLE `attachments` 
            CHANGE COLUMN `entity_type` `entity_type` ENUM(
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
                'ActionTrackers',
                'LibraryV2'
            ) NOT NULL;
        ");
        }

        public override void Down()
        {
            // Rows still holding 'LibraryV2' have no matching value once it is removed. Under
            // strict SQL mode this ALTER then fails; otherwise those rows are stored as the enum's
            // empty error value. Such rows need dealing with before Down runs.
            Execute.Sql(@"
            ALTER TABLE `attachments` 
            CHANGE COLUMN `entity_type` `entity_type` ENUM(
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
    }
}
