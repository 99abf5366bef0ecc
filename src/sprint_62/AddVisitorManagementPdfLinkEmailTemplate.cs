namespace IncidentReporter.Migrations.Migrations.sprint_62
{
    using global::FluentMigrator;

    // Global portal email template that notifies a site's visitor management
    // contacts there has been a visitor at their site. It carries a link to the
    // PDF version of the visitor record.
    //
    // Seeded at organisation_id IS NULL. The provider and provider_namespace are
    // copied from an existing active email template, preferring a
    // visitor_management one.
    [Migration(261111120000, TransactionBehavior.Default)]
    public class AddVisitorManagementPdfLinkEmailTemplate : Migration
    {
        /// <summary>
        /// Entity and event types are used only by Down. Up repeats the same literals inline, so a
        /// change must be made in both places.
        /// </summary>
        private const string EntityType = "visitor_management";
        private const string EventType = "visitor_management_pdf_link";

        /// <summary>
        /// Variables is never read; Up repeats this list inline. userName appears in the body but
        /// not in the list.
        /// </summary>
        private const string Variables = "visitorName,siteName,pdfLink,emailFooter";

        public override void Up()
        {
            // Inserts nothing when no active Email template exists. The boolean ORDER BY puts
            // visitor_management rows first, then the lowest id. There is no existence check, so
            // running it twice adds a duplicate.
            this.Execute.Sql(@"
            INSERT INTO `notification_templates`
                (`organisation_id`, `entity_type`, `event_type`, `description`,
                 `channel`, `provider`, `provider_namespace`, `local_file_path`,
                 `provider_template_sid`, `subject`, `body`,
                 `variables`, `html_preview`, `jsreport_template_id`,
                 `jsreport_template_version`, `version`, `created_on`, `modified_on`,
                 `status`)
            SELECT
                NULL,
                'visitor_management',
                'visitor_management_pdf_link',
                'Visitor Management email with a link to the record PDF',
                'Email',
                src.`provider`,
                src.`provider_namespace`,
                NULL,
                NULL,
                'A visitor has entered {{siteName}}',
                '<p>Hello {{userName}},</p>
<p>A visitor has entered your site <strong>{{siteName}}</strong>.</p>
<p>Visitor: <strong>{{visitorName}}</strong></p>
<p><a href=""{{pdfLink}}"">Download full visitor details PDF</a></p>
{{emailFooter}}',
                'visitorName,siteName,pdfLink,emailFooter',
                NULL,
                NULL,
                NULL,
                1,
                UTC_TIMESTAMP(),
                UTC_TIMESTAMP(),
                1
            FROM `notification_templates` src
            WHERE src.`channel` = 'Email'
              AND src.`status` = 1
            ORDER BY (src.`entity_type` = 'visitor_management') DESC, src.`id`
            LIMIT 1;
        ");
        }

        public override void Down()
        {
            // Removes every global row with this event, duplicates included.
            this.Execute.Sql(@"
            DELETE FROM `notification_templates`
            WHERE `channel` = 'Email'
              AND `organisation_id` IS NULL
              AND `entity_type` = '" + EntityType + @"'
              AND `event_type` = '" + EventType + @"';
        ");
        }
    }
}
