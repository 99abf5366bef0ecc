/*
 * Adds two Push templates with no organisation, one for work_permit_v2 and one for inspection_v2.
 * Each is built by an INSERT ... SELECT that copies channel, provider, provider template id,
 * report template id, version and status from the lowest-id Push template whose entity type is
 * safety_alerts. Subject and body are fixed text using the {{Status}} and {{Uid}} placeholders,
 * which the variables column lists. Down deletes only the global Push rows with these entity and
 * event types.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_59;

/// <summary>
/// Adds global Push notification templates for Work Permit V2 and
/// Inspection V2 workflow transitions. Channel, provider and template
/// settings are copied from the first existing safety alerts Push template.
///
/// Forward : 260923100000
/// </summary>
[Migration(260923100000)]
public class AddWorkPermitAndInspectionPushTemplates : Migration
{
    /// <summary>
    /// ORDER BY id with LIMIT 1 picks a single source row. For example, if safety_alerts has Push
    /// templates with ids 7 and 12, the copied settings come from 7.
    /// </summary>
    public override void Up()
    {
        // Generic Push templates with no organisation; the provider settings
        // are mirrored from an existing safety alerts Push template.
        Execute.Sql(@"
            INSERT INTO `notification_templates`
                (`organisation_id`, `entity_type`, `event_type`, `description`,
                 `channel`, `provider`, `local_file_path`,
                 `provider_template_sid`, `subject`, `body`,
                 `variables`, `html_preview`, `jsreport_template_id`,
                 `version`, `created_on`, `modified_on`, `status`)
            SELECT
                NULL,
                'work_permit_v2',
                'work_permit_v2_push',
                'Generic push notification for Work Permit V2 workflow transitions',
                src.`channel`,
                src.`provider`,
                NULL,
                src.`provider_template_sid`,
                'Work Permit {{Status}}',
                'Work Permit {{Uid}} status changed to {{Status}}. Tap to review.',
                'Status,Uid',
                NULL,
                src.`jsreport_template_id`,
                src.`version`,
                UTC_TIMESTAMP(),
                UTC_TIMESTAMP(),
                src.`status`
            FROM `notification_templates` src
            WHERE src.`channel` = 'Push'
              AND src.`entity_type` = 'safety_alerts'
            ORDER BY src.`id`
            LIMIT 1;
        ");

        // This repeats the copy for inspection_v2, independent of the first insert. Each insert
        // adds nothing when no safety_alerts Push template exists, because LIMIT 1 over an empty
        // result yields no row. Because src.status is copied, the new template is active only if
        // its source is.
        Execute.Sql(@"
            INSERT INTO `notification_templates`
                (`organisation_id`, `entity_type`, `event_type`, `description`,
                 `channel`, `provider`, `local_file_path`,
                 `provider_template_sid`, `subject`, `body`,
                 `variables`, `html_preview`, `jsreport_template_id`,
                 `version`, `created_on`, `modified_on`, `status`)
            SELECT
                NULL,
                'inspection_v2',
                'inspection_v2_push',
                'Generic push notification for Inspection V2 workflow transitions',
                src.`channel`,
                src.`provider`,
                NULL,
                src.`provider_template_sid`,
                'Inspection {{Status}}',
                'Inspection {{Uid}} status changed to {{Status}}. Tap to review.',
                'Status,Uid',
                NULL,
                src.`jsreport_template_id`,
                src.`version`,
                UTC_TIMESTAMP(),
                UTC_TIMESTAMP(),
                src.`status`
            FROM `notification_templates` src
            WHERE src.`channel` = 'Push'
              AND src.`entity_type` = 'safety_alerts'
            ORDER BY src.`id`
            LIMIT 1;
        ");
    }

    public override void Down()
    {
        // The organisation_id IS NULL condition keeps any organisation-specific templates that
        // share these entity and event types.
        Execute.Sql(@"
            DELETE FROM `notification_templates`
            WHERE `channel` = 'Push'
              AND `organisation_id` IS NULL
              AND `entity_type` = 'work_permit_v2'
              AND `event_type` = 'work_permit_v2_push';
        ");

        Execute.Sql(@"
            DELETE FROM `notification_templates`
            WHERE `channel` = 'Push'
              AND `organisation_id` IS NULL
              AND `entity_type` = 'inspection_v2'
              AND `event_type` = 'inspection_v2_push';
        ");
    }
}
