/*
 * Creates library_v2, a library table scoped by organisation and site whose rows can nest under a
 * parent library, and library_folder_checks, which holds a LONGTEXT folder_checks value for each
 * library. The checks table references library_v2, so Up creates library_v2 first and Down drops
 * library_folder_checks first. Reversing either order makes MySQL reject the foreign key or the
 * drop.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260506121413, TransactionBehavior.Default)]
public class AddLibraryV2Tables : Migration
{
    public override void Up()
    {
        // parent_library_id is nullable, so top-level libraries can exist. Because the key
        // references the same table, a library that still has children cannot be deleted. status
        // has no default, so every insert must supply it.
        Execute.Sql(@"
            CREATE TABLE `library_v2` (
              `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
              `name` VARCHAR(100) NOT NULL,
              `organisation_id` INT UNSIGNED NOT NULL,
              `site_id` INT UNSIGNED NOT NULL,
              `category_id` INT NOT NULL,
              `parent_library_id` INT UNSIGNED NULL,
              `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              `created_by` INT NOT NULL,
              `modified_by` INT NOT NULL,
              `status` TINYINT(1) NOT NULL,

              PRIMARY KEY (`id`),

              CONSTRAINT `fk_library_organisation`
                FOREIGN KEY (`organisation_id`) REFERENCES `organisations` (`id`),

              CONSTRAINT `fk_library_site`
                FOREIGN KEY (`site_id`) REFERENCES `incident_locations` (`id`),

              CONSTRAINT `fk_library_category`
                FOREIGN KEY (`category_id`) REFERENCES `library_categories` (`id`),

              CONSTRAINT `fk_library_parent_library`
                FOREIGN KEY (`parent_library_id`) REFERENCES `library_v2` (`id`),

              INDEX `idx_library_organisation_id` (`organisation_id`),
              INDEX `idx_library_site_id` (`site_id`),
              INDEX `idx_library_category_id` (`category_id`),
              INDEX `idx_library_parent_library_id` (`parent_library_id`),
              INDEX `idx_library_status` (`status`),
              INDEX `idx_library_org_site_category`
                (`organisation_id`, `site_id`, `category_id`)
            );
        ");
        // folder_checks is NOT NULL with no default, so an insert must supply a value. The
        // composite index leads with organisation_id, so lookups by organisation alone and lookups
        // by organisation and library can both use it.
        Execute.Sql(@"
            CREATE TABLE `library_folder_checks` (
              `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
              `library_id` INT UNSIGNED NOT NULL,
              `organisation_id` INT UNSIGNED NOT NULL,
              `folder_checks` LONGTEXT NOT NULL,
              `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              `modified_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              `created_by` INT NOT NULL,
              `modified_by` INT NOT NULL,
              `status` TINYINT(1) NOT NULL,

              PRIMARY KEY (`id`),

              CONSTRAINT `fk_library_folder_checks_organisation`
                FOREIGN KEY (`organisation_id`) REFERENCES `organisations` (`id`),

              CONSTRAINT `fk_library_folder_checks_library`
                FOREIGN KEY (`library_id`) REFERENCES `library_v2` (`id`),

              INDEX `idx_library_folder_checks_library_id` (`library_id`),
              INDEX `idx_library_folder_checks_organisation_id` (`organisation_id`),
              INDEX `idx_library_folder_checks_status` (`status`),
              INDEX `idx_library_folder_checks_org_library`
                (`organisation_id`, `library_id`)
            );
        ");
    }

    public override void Down()
    {
        // Both drops use IF EXISTS, so Down still completes when either table is absent.
        Execute.Sql(@"
            DROP TABLE IF EXISTS `library_folder_checks`;
        ");

        Execute.Sql(@"
            DROP TABLE IF EXISTS `library_v2`;
        ");
    }
}
