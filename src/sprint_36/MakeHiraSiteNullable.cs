/*
 * Lets risk_assessments.site_id hold NULL while keeping its foreign key to incident_locations.id,
 * and Down makes the column required again. Both directions drop the constraint, change the column
 * with the same INT(10) UNSIGNED type, and recreate the constraint under the same name and target.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    [Migration(260212131415)]
    public class MakeHiraSiteNullable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE `risk_assessments`
                DROP FOREIGN KEY `fk_risk_assessments_site_id`;
        ");
            Execute.Sql(@"
                ALTER TABLE `risk_assessments`
                CHANGE COLUMN `site_id` `site_id` INT(10) UNSIGNED NULL;
        ");
            // Once the column is nullable, a NULL site_id passes this constraint, while any
            // non-null value must still match an incident_locations row.
            Execute.Sql(@"
                ALTER TABLE `risk_assessments`
                ADD CONSTRAINT `fk_risk_assessments_site_id`
                FOREIGN KEY (`site_id`)
                REFERENCES `incident_locations` (`id`);
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE `risk_assessments`
                DROP FOREIGN KEY `fk_risk_assessments_site_id`;
        ");

            // This fails if any row has a NULL site_id by then, so such rows must be filled first.
            Execute.Sql(@"
                ALTER TABLE `risk_assessments`
                CHANGE COLUMN `site_id` `site_id` INT(10) UNSIGNED NOT NULL;
        ");

            Execute.Sql(@"
                ALTER TABLE `risk_assessments`
                ADD CONSTRAINT `fk_risk_assessments_site_id`
                FOREIGN KEY (`site_id`)
                REFERENCES `incident_locations` (`id`);
        ");
        }
    }
}
