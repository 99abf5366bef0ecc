/*
 * Up relaxes library_v2.site_id to allow NULL and Down restores NOT NULL, each rebuilding the same
 * index and foreign key around the column change.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    /// <summary>
    /// Allows library_v2 rows with no site. The foreign key and the composite index are dropped
    /// first because both include site_id, and are added again once the column is changed.
    /// </summary>
    [Migration(260710110000)]
    public class MakeLibraryV2SiteIdNullable : Migration
    {
        public override void Up()
        {
            // After it is re-added, the foreign key still points at incident_locations.id. A NULL
            // site_id is not checked against it, so rows may now have no site while any non-null
            // value must still exist there.
            Execute.Sql(@"
            ALTER TABLE `library_v2`
            DROP FOREIGN KEY `fk_library_site`;

            ALTER TABLE `library_v2`
            DROP INDEX `idx_library_org_site_category`;

            ALTER TABLE `library_v2`
            MODIFY COLUMN `site_id` INT UNSIGNED NULL DEFAULT NULL;

            ALTER TABLE `library_v2`
            ADD INDEX `idx_library_org_site_category` (`organisation_id`, `site_id`, `category_id`);

            ALTER TABLE `library_v2`
            ADD CONSTRAINT `fk_library_site`
                FOREIGN KEY (`site_id`) REFERENCES `incident_locations` (`id`);
        ");
        }

        public override void Down()
        {
            // Down makes site_id NOT NULL again, so any rows that by then have a NULL site_id must
            // be given a site or removed before rolling back; the column can no longer hold them.
            Execute.Sql(@"
            ALTER TABLE `library_v2`
            DROP FOREIGN KEY `fk_library_site`;

            ALTER TABLE `library_v2`
            DROP INDEX `idx_library_org_site_category`;

            ALTER TABLE `library_v2`
            MODIFY COLUMN `site_id` INT UNSIGNED NOT NULL;

            ALTER TABLE `library_v2`
            ADD INDEX `idx_library_org_site_category` (`organisation_id`, `site_id`, `category_id`);

            ALTER TABLE `library_v2`
            ADD CONSTRAINT `fk_library_site`
                FOREIGN KEY (`site_id`) REFERENCES `incident_locations` (`id`);
        ");
        }
    }
}
