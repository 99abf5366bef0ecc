/*
 * Widens the set of allowed values in the entity_type ENUM column of the attachments table by two
 * work-permit kinds, and narrows it back on rollback. Up and Down each send one raw MySQL ALTER
 * TABLE statement through FluentMigrator's Execute.Sql. The two value lists are identical except
 * for the last two entries.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so this one runs after the one
    /// numbered 250910162500.
    /// </summary>
    [Migration(250911122000)]
    public class AddWorkPermitEnEntityType : Migration
    {
        /// <summary>
        /// MODIFY COLUMN replaces the whole column definition, so every earlier ENUM value and NOT
        /// NULL must be restated here. Leaving a value out would drop it from the allowed set, and
        /// leaving out NOT NULL would make the column nullable.
        /// </summary>
        public override void Up()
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

        /// <summary>
        /// Restates the list as it was before Up, without 'WorkPermit' and 'WorkPermitHistory', so
        /// a rollback returns the column to its previous definition.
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
                  'TempTasks'
                ) NOT NULL;
            ");
        }
    }
}
