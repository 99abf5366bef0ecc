/*
 * Adds a nullable signed INT category_id column to pre_startup_safety_reviews, with no index or
 * foreign key; Down drops the column along with any stored values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260508165000, TransactionBehavior.None)]
	public class AddCategoryIdToPreStartupSafetyReviewsTable : Migration
	{
		public override void Up()
		{
			Execute.Sql(@"
            ALTER TABLE pre_startup_safety_reviews
                ADD category_id INT NULL;");
		}

		public override void Down()
		{
			Execute.Sql(@"
            ALTER TABLE pre_startup_safety_reviews
                DROP COLUMN category_id;");
		}
	}
}
