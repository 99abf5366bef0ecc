/*
 * Adds file_extension to org_module_jsreport_templates, ending as NOT NULL with default '.pdf',
 * and drops it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260805120000)]
    public class AddFileExtensionToOrgModuleJsReportTemplates : Migration
    {
        public override void Up()
        {
            // The column is added as nullable first, so every existing row briefly holds NULL.
            // Those rows are backfilled to '.pdf', and only then is the column tightened to NOT
            // NULL, which would otherwise clash with the NULLs.
            Execute.Sql(@"
            ALTER TABLE org_module_jsreport_templates
                ADD COLUMN file_extension VARCHAR(16) NULL AFTER template_version;

            UPDATE org_module_jsreport_templates
            SET file_extension = '.pdf'
            WHERE file_extension IS NULL
               OR TRIM(file_extension) = '';

            ALTER TABLE org_module_jsreport_templates
                MODIFY COLUMN file_extension VARCHAR(16) NOT NULL DEFAULT '.pdf';
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE org_module_jsreport_templates
                DROP COLUMN file_extension;
        ");
        }
    }
}
