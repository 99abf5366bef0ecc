/*
 * Widens the uniqueness rule on org_module_jsreport_templates from (organisation_id, module_id,
 * category_id, section_id) to those ids plus a new nullable template_usage column. Up adds the
 * column, then the new key, and then drops the old key. Down deletes rows that have a usage,
 * restores the old key, and then drops the new key and the column. Each step checks for its column
 * or index first, so a rerun after partial success skips the work already done.
 */
namespace IncidentReporter.Migrations.Migrations.sprint_62
{
    using global::FluentMigrator;

    [Migration(261102120000, TransactionBehavior.Default)]
    public class AddTemplateUsageToOrgModuleJsReportTemplates : Migration
    {
        private const string TableName = "org_module_jsreport_templates";
        private const string UsageColumn = "template_usage";
        private const string OldUniqueKey = "uq_org_module_jsreport_templates_org_module_category_section";
        private const string NewUniqueKey = "uq_org_module_jsreport_tpl_cat_section_usage";

        public override void Up()
        {
            if (!Schema.Table(TableName).Column(UsageColumn).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE org_module_jsreport_templates
                    ADD COLUMN template_usage VARCHAR(50) NULL AFTER section_id;");
            }

            // The new key is added before the old one is dropped, so at least one unique rule
            // covers the table at every point. MySQL treats NULLs in a unique index as distinct,
            // so once the old key is gone, rows with a NULL template_usage can repeat the same
            // four ids.
            if (!Schema.Table(TableName).Index(NewUniqueKey).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE org_module_jsreport_templates
                    ADD UNIQUE KEY uq_org_module_jsreport_tpl_cat_section_usage
                        (organisation_id, module_id, category_id, section_id, template_usage);");
            }

            if (Schema.Table(TableName).Index(OldUniqueKey).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE org_module_jsreport_templates
                    DROP INDEX uq_org_module_jsreport_templates_org_module_category_section;");
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Column(UsageColumn).Exists())
            {
                // This delete must run before the old key is restored. Rows such as (1, 2, 3, 4,
                // 'x') and (1, 2, 3, 4, NULL) share the four ids, and adding the four-column key
                // would fail on them.
                Execute.Sql(@"
                DELETE FROM org_module_jsreport_templates
                WHERE template_usage IS NOT NULL;");
            }

            if (!Schema.Table(TableName).Index(OldUniqueKey).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE org_module_jsreport_templates
                    ADD UNIQUE KEY uq_org_module_jsreport_templates_org_module_category_section
                        (organisation_id, module_id, category_id, section_id);");
            }

            if (Schema.Table(TableName).Index(NewUniqueKey).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE org_module_jsreport_templates
                    DROP INDEX uq_org_module_jsreport_tpl_cat_section_usage;");
            }

            if (Schema.Table(TableName).Column(UsageColumn).Exists())
            {
                Execute.Sql(@"
                ALTER TABLE org_module_jsreport_templates
                    DROP COLUMN template_usage;");
            }
        }
    }
}
