/*
 * Adds a nullable section_id to org_module_jsreport_templates and widens the table's uniqueness
 * rule from organisation, module and category to organisation, module, category and section, plus
 * a separate index on section_id. Down removes both keys and the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_50
{
    [Migration(260716120000)]
    public class AddSectionIdToOrgModuleJsReportTemplates : Migration
    {
        public override void Up()
        {
            // Existing rows get section_id NULL. MySQL treats NULLs in a unique index as distinct,
            // so rows whose section_id is NULL are not held unique against each other by the new
            // key.
            Execute.Sql(@"
            ALTER TABLE org_module_jsreport_templates
                ADD COLUMN section_id INT NULL AFTER category_id;

            ALTER TABLE org_module_jsreport_templates
                DROP INDEX uq_org_module_jsreport_templates_org_module_category,
                ADD UNIQUE KEY uq_org_module_jsreport_templates_org_module_category_section
                    (organisation_id, module_id, category_id, section_id),
                ADD KEY idx_org_module_jsreport_templates_section (section_id);
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE org_module_jsreport_templates
                DROP INDEX uq_org_module_jsreport_templates_org_module_category_section,
                DROP INDEX idx_org_module_jsreport_templates_section,
                DROP COLUMN section_id;
        ");
        }
    }
}
