/*
 * Converts organisation_modules and its text columns to utf8mb3 with utf8mb3_unicode_ci, rewriting
 * stored values; Down converts back to latin1 with latin1_swedish_ci, where characters outside
 * latin1 cannot be kept.
 */
using System.Data.Common;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260511141214, TransactionBehavior.None)]
	public class ChangeOrganisationModuleCharacterSet : Migration
	{
		public override void Up()
		{
			Execute.Sql(@"
            ALTER TABLE organisation_modules
            CONVERT TO CHARACTER SET utf8mb3
            COLLATE utf8mb3_unicode_ci;
        ");
		}

		public override void Down()
		{
			Execute.Sql(@"
            ALTER TABLE organisation_modules
            CONVERT TO CHARACTER SET latin1
            COLLATE latin1_swedish_ci;
        ");
		}
	}
}
