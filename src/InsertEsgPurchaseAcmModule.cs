/*
 * Registers an Esg module and its app counterpart in acm_modules, and adds an Esg entry to
 * organisation_modules that is neither mandatory nor visible. Down removes those rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations
{
    [Migration(251124174801)]
    public class InsertEsgPurchaseAcmModule : Migration
    {
        /// <summary>
        /// Both inserts are plain, with no existence check, so each run adds these rows again.
        /// </summary>
        public override void Up()
        {
            // Insert into `acm_modules`
            Execute.Sql(@"
            INSERT INTO `acm_modules` (`name`, `description`, `status`) 
            VALUES 
                ('Esg', 'Module for managing Environmental, Social, and Governance Purchases', 1),
                ('app-Esg', 'App interface for managing Environmental, Social, and Governance Purchases', 1);
        ");

            // Insert into `organisation_modules`
            Execute.Sql(@"
            INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
            VALUES 
                ('Esg', 0, 0);
        ");
        }

        /// <summary>
        /// organisation_modules is cleared before acm_modules. The name match removes every row
        /// with these names, including rows that existed before Up ran.
        /// </summary>
        public override void Down()
        {
            // Remove from `organisation_modules`
            Execute.Sql(@"
            DELETE FROM `organisation_modules` 
            WHERE `modules` = 'Esg';
        ");

            // Remove from `acm_modules`
            Execute.Sql(@"
            DELETE FROM `acm_modules` 
            WHERE `name` IN ('Esg', 'app-Esg');
        ");
        }
    }
}
