/*
 * Replaces template_shortid in org_module_jsreport_templates with template_id plus
 * template_version, copying the values across; Down copies template_id back into a recreated
 * template_shortid.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    [Migration(260610100000)]
    public class UpdateOrgModuleJsReportTemplatesForTemplateManager : Migration
    {
        public override void Up()
        {
            // The steps must run in this order: add the new columns, copy, then drop the old one.
            // A NULL or empty shortid leaves template_id NULL, and template_version starts NULL
            // for every row.
            Execute.Sql(@"
            ALTER TABLE org_module_jsreport_templates
                ADD COLUMN template_id VARCHAR(36) NULL AFTER template_name,
                ADD COLUMN template_version INT NULL AFTER template_id;

            UPDATE org_module_jsreport_templates
            SET template_id = template_shortid
            WHERE template_shortid IS NOT NULL
              AND template_shortid <> '';

            ALTER TABLE org_module_jsreport_templates
                DROP COLUMN template_shortid;
        ");
        }

        public override void Down()
        {
            // template_version has no older counterpart, so its values are lost on rollback.
            Execute.Sql(@"
            ALTER TABLE org_module_jsreport_templates
                ADD COLUMN template_shortid VARCHAR(128) NULL AFTER template_name;

            UPDATE org_module_jsreport_templates
            SET template_shortid = template_id
            WHERE template_id IS NOT NULL
              AND template_id <> '';

            ALTER TABLE org_module_jsreport_templates
                DROP COLUMN template_version,
                DROP COLUMN template_id;
        ");
        }
    }
}
