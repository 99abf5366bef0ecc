/*
 * Fills the new validated and released columns from the two history tables. For each incident or
 * investigation it takes the latest history comment that records a move to the matching status. Up
 * turns off MySQL safe-update mode, runs four UPDATE ... JOIN statements of the same shape, then
 * turns the mode back on. Each update writes only rows whose _by column is still NULL, so values
 * already set are kept and a rerun changes nothing that is already filled. The columns must exist
 * first, and the lower version number of the column migration ensures that.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41;

[Migration(260412192600)]
public class BackfillValidatedAndReleasedFields : Migration
{
    public override void Up()
    {
        // With SQL_SAFE_UPDATES on, MySQL rejects updates whose WHERE does not use a key column.
        // These updates filter on non-key IS NULL columns, so the mode is turned off here and
        // restored after all four steps.
        Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
        BackfillIncidentValidation();
        BackfillIncidentReportRelease();
        BackfillInvestigationValidation();
        BackfillInvestigationReportRelease();
        Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
    }

    /// <summary>
    /// The derived table keeps one row per entity. GROUP_CONCAT lists the commenters newest first
    /// and SUBSTRING_INDEX keeps the first entry. For example, if user 12 commented first and user
    /// 7 later, the list is '7,12', so 7 is written along with the MAX created_on. CAST turns that
    /// text into a number. The doubled quotes are SQL escapes, so the pattern matches the status
    /// name in single quotes inside the comment text.
    /// </summary>
    private void BackfillIncidentValidation()
    {
        // Logic: When comments says 'has been updated to 'Validated''
        Execute.Sql(
            @"
            UPDATE incident_management_incidents i
            INNER JOIN (
                SELECT entity_id, 
                       SUBSTRING_INDEX(
                           GROUP_CONCAT(commented_by ORDER BY created_on DESC), 
                           ',', 1) as commented_by, 
                       MAX(created_on) as created_on
                FROM incident_management_incident_history
                WHERE entity_type = 'IncidentManagementIncident'
                  AND (comments LIKE '%has been updated to ''Validated''%' 
                       OR comments LIKE '%has been updated to ''Validated_1''%')
                GROUP BY entity_id
            ) h ON i.id = h.entity_id
            SET i.incident_validated_by = CAST(h.commented_by AS UNSIGNED),
                i.incident_validated_on = h.created_on
            WHERE i.incident_validated_by IS NULL;
        "
        );
    }

    /// <summary>
    /// Uses the same newest-commenter logic against incident history, and accepts either of two
    /// spellings of the release status.
    /// </summary>
    private void BackfillIncidentReportRelease()
    {
        // Logic: When comments says 'has been updated to 'FIRReleased''
        Execute.Sql(
            @"
            UPDATE incident_management_incidents i
            INNER JOIN (
                SELECT entity_id, 
                       SUBSTRING_INDEX(
                           GROUP_CONCAT(commented_by ORDER BY created_on DESC), 
                           ',', 1) as commented_by, 
                       MAX(created_on) as created_on
                FROM incident_management_incident_history
                WHERE entity_type = 'IncidentManagementIncident'
                  AND (comments LIKE '%has been updated to ''FIRReleased''%' 
                       OR comments LIKE '%has been updated to ''FIR Released''%')
                GROUP BY entity_id
            ) h ON i.id = h.entity_id
            SET i.incident_report_released_by = CAST(h.commented_by AS UNSIGNED),
                i.incident_report_released_on = h.created_on
            WHERE i.incident_report_released_by IS NULL;
        "
        );
    }

    /// <summary>
    /// Reads investigation history rows with entity_type 'Investigation' instead of the incident
    /// tables. Otherwise it is built like the incident validation step.
    /// </summary>
    private void BackfillInvestigationValidation()
    {
        // Logic: When comments says 'has been updated to 'Validated''
        Execute.Sql(
            @"
            UPDATE incident_management_investigation i
            INNER JOIN (
                SELECT entity_id, 
                       SUBSTRING_INDEX(
                           GROUP_CONCAT(commented_by ORDER BY created_on DESC), 
                           ',', 1) as commented_by, 
                       MAX(created_on) as created_on
                FROM incident_management_investigation_history
                WHERE entity_type = 'Investigation'
                  AND (comments LIKE '%has been updated to ''Validated''%' 
                       OR comments LIKE '%has been updated to ''Validate_2''%')
                GROUP BY entity_id
            ) h ON i.id = h.entity_id
            SET i.investigation_validated_by = CAST(h.commented_by AS UNSIGNED),
                i.investigation_validated_on = h.created_on
            WHERE i.investigation_validated_by IS NULL;
        "
        );
    }

    /// <summary>
    /// Only one spelling of the status is matched here.
    /// </summary>
    private void BackfillInvestigationReportRelease()
    {
        // Logic: When comments says 'has been updated to 'Final Report Released''
        Execute.Sql(
            @"
            UPDATE incident_management_investigation i
            INNER JOIN (
                SELECT entity_id, 
                       SUBSTRING_INDEX(
                           GROUP_CONCAT(commented_by ORDER BY created_on DESC), 
                           ',', 1) as commented_by, 
                       MAX(created_on) as created_on
                FROM incident_management_investigation_history
                WHERE entity_type = 'Investigation'
                  AND comments LIKE '%has been updated to ''Final Report Released''%'
                GROUP BY entity_id
            ) h ON i.id = h.entity_id
            SET i.investigation_report_released_by = CAST(h.commented_by AS UNSIGNED),
                i.investigation_report_released_on = h.created_on
            WHERE i.investigation_report_released_by IS NULL;
        "
        );
    }

    /// <summary>
    /// Rolling back only this migration leaves the backfilled values in place. They disappear only
    /// when AddValidatedAndReleasedColumns is rolled back and drops the columns.
    /// </summary>
    public override void Down()
    {
        // No specific down migration for data migration as it's optional
    }
}
