/*
 * Creates org_module_jsreport_templates, which maps each (organisation_id, module_id, category_id)
 * combination to at most one template name and short id through a unique key. Unlike the other
 * tables in this set it declares no foreign keys, engine or charset, so server defaults apply and
 * the ids are not checked against other tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
	[Migration(260526170100, TransactionBehavior.None)]
	public class CreateOrgModuleJsReportTemplatesTable : Migration
	{
		public override void Up()
		{
			// modified_on has ON UPDATE CURRENT_TIMESTAMP, so MySQL refreshes it whenever a row
			// changes; modified_by may be NULL.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS org_module_jsreport_templates (
                id INT AUTO_INCREMENT PRIMARY KEY,
                organisation_id INT NOT NULL,
                module_id INT NOT NULL,
                category_id INT NOT NULL,
                template_name VARCHAR(1024) NULL,
                template_shortid VARCHAR(128) NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP 
                    ON UPDATE CURRENT_TIMESTAMP,
                modified_by INT,
                status TINYINT NOT NULL DEFAULT 1,

                UNIQUE KEY uq_org_module_jsreport_templates_org_module_category
                    (organisation_id, module_id, category_id),

                KEY idx_org_module_jsreport_templates_status (status),
                KEY idx_org_module_jsreport_templates_org (organisation_id),
                KEY idx_org_module_jsreport_templates_module (module_id),
                KEY idx_org_module_jsreport_templates_category (category_id)
            );
        ");
		}

		public override void Down()
		{
			Execute.Sql(@"
            DROP TABLE IF EXISTS org_module_jsreport_templates;
        ");
		}
	}
}
