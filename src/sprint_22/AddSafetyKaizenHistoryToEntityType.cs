/*
 * Widens the entity_type ENUM on the attachments table so that attachments can be tagged
 * 'SafetyKaizenHistory', and narrows it back on rollback. Both directions send one raw MySQL ALTER
 * statement that restates the complete list of values, because MySQL has no way to add a single
 * ENUM member on its own.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22;

/// <summary>
/// FluentMigrator applies migrations in ascending order of this number, so it must stay unique and
/// sort after every migration it depends on.
/// </summary>
[Migration(251016101112)]
public class AddSafetyKaizenHistoryToEntityType : Migration
{
    public override void Up()
    {
        // Existing values keep their positions and the new one is appended last, because MySQL
        // stores ENUM values by index. NOT NULL is repeated because MODIFY COLUMN replaces the
        // whole column definition, and leaving it out would make the column nullable.
        Execute.Sql(@"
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
                  'TempTasks',
                  'WorkPermit',
                  'WorkPermitHistory',
                  'SafetyKaizenHistory'
                ) NOT NULL;
            ");
    }

    /// <summary>
    /// Rows that already hold 'SafetyKaizenHistory' must be changed or removed first, because the
    /// narrowed ENUM can no longer store that value.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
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
                  'TempTasks',
                  'WorkPermit',
                  'WorkPermitHistory'
                ) NOT NULL;
            ");
    }
}
