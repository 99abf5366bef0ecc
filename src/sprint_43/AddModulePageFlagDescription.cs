/*
 * Adds a nullable LONGTEXT module_flags_description column after position in organisation_modules;
 * Down drops it with IF EXISTS, so rolling back does not fail when the column is already gone.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260511121314, TransactionBehavior.None)]
	public class AddModulePageFlagDescription : Migration
	{
		public override void Up()
		{
			Execute.Sql(@"
            ALTER TABLE `organisation_modules` 
            ADD COLUMN `module_flags_description` 
            LONGTEXT NULL AFTER `position`;");

		}

		public override void Down()
		{
			Execute.Sql(@"
            ALTER TABLE `organisation_modules`
                DROP COLUMN IF EXISTS `module_flags_description`;");
		}
	}
}
