/*
 * Creates organisation_sections, which holds named sections per organisation, and user_sections,
 * which assigns users to those sections within an organisation. The second table references the
 * first, so Up creates them in that order and Down drops them in reverse.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    /// <summary>
    /// Version 260603120000 is the highest in this document, so this migration runs last among
    /// them.
    /// </summary>
    [Migration(260603120000, TransactionBehavior.Default)]
    public class CreateUserSectionsTables : Migration
    {
        public override void Up()
        {
            // MySQL refreshes modified_on on every update through ON UPDATE CURRENT_TIMESTAMP, and
            // created_by and modified_by may be NULL. NO ACTION blocks deleting an organisation
            // that still has sections.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS organisation_sections (
               id INT AUTO_INCREMENT PRIMARY KEY,
               organisation_id INT UNSIGNED NOT NULL,
               name VARCHAR(255) NOT NULL,
               description TEXT NULL,
               created_by INT NULL,
               created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
               modified_by INT NULL,
               modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
               status TINYINT NOT NULL DEFAULT 1,
               CONSTRAINT fk_organisation_sections_org_id
                   FOREIGN KEY (organisation_id)
                   REFERENCES organisations (id)
                   ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");

            // All three foreign keys use NO ACTION, so a user, organisation or section still
            // referenced here cannot be deleted. The three single-column indexes serve lookups by
            // each of them.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS user_sections (
               id INT AUTO_INCREMENT PRIMARY KEY,
               user_id INT UNSIGNED NOT NULL,
               organisation_id INT UNSIGNED NOT NULL,
               section_id INT NOT NULL,
               created_by INT NULL,
               created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
               modified_by INT NULL,
               modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
               status TINYINT NOT NULL DEFAULT 1,
               INDEX idx_user_sections_user_id (user_id),
               INDEX idx_user_sections_org_id (organisation_id),
               INDEX idx_user_sections_section_id (section_id),
               CONSTRAINT fk_user_sections_user_id
                   FOREIGN KEY (user_id)
                   REFERENCES users (id)
                   ON DELETE NO ACTION
                   ON UPDATE NO ACTION,
               CONSTRAINT fk_user_sections_org_id
                   FOREIGN KEY (organisation_id)
                   REFERENCES organisations (id)
                   ON DELETE NO ACTION
                   ON UPDATE NO ACTION,
               CONSTRAINT fk_user_sections_section_id
                   FOREIGN KEY (section_id)
                   REFERENCES organisation_sections (id)
                   ON DELETE NO ACTION
                   ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        /// <summary>
        /// user_sections is dropped first, because its foreign key to organisation_sections would
        /// otherwise block the drop.
        /// </summary>
        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS user_sections;");
            Execute.Sql("DROP TABLE IF EXISTS organisation_sections;");
        }
    }
}
