/*
 * Adds a nullable category_id to org_module_association_configs and rebuilds the unique index
 * uq_org_module_assoc to include it, so a combination may repeat once per category; Down reverses
 * both steps.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260507120000, TransactionBehavior.None)]
	public class AddCategoryIdToOrgModuleAssociationConfigs : Migration
	{
		public override void Up()
		{
			Execute.Sql(@"
            ALTER TABLE org_module_association_configs
                ADD COLUMN category_id INT UNSIGNED NULL AFTER target_module_id;");

			// The index is dropped and created again with category_id added; MySQL unique indexes
			// treat NULLs as distinct, so rows with a NULL category_id never conflict.
			Execute.Sql(@"
            ALTER TABLE org_module_association_configs
                DROP INDEX uq_org_module_assoc;");

			Execute.Sql(@"
            CREATE UNIQUE INDEX uq_org_module_assoc
                ON org_module_association_configs
                (organisation_id, source_module_id, target_module_id,
                 category_id, section_id, check_id);");
		}

		public override void Down()
		{
			Execute.Sql(@"
            ALTER TABLE org_module_association_configs
                DROP INDEX uq_org_module_assoc;");

			// Recreating the narrower index fails if existing rows differ only by category_id.
			Execute.Sql(@"
            CREATE UNIQUE INDEX uq_org_module_assoc
                ON org_module_association_configs
                (organisation_id, source_module_id, target_module_id,
                 section_id, check_id);");

			Execute.Sql(@"
            ALTER TABLE org_module_association_configs
                DROP COLUMN category_id;");
		}
	}
}
