/*
 * Creates library_v2_checks, which stores a LONGTEXT checks value for a library folder or file
 * identified by entity_id and entity_type; Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_51
{
    [Migration(260721125500)]
    public class AddLibraryV2ChecksTable : Migration
    {
        public override void Up()
        {
            // entity_type accepts only 'Folder' or 'File'. The unique key (entity_id, entity_type)
            // leaves out organisation_id, so each id and type pair can have one row in total
            // rather than one per organisation, and a second insert of the same pair fails.
            // entity_id has no foreign key. created_by and modified_by have no default.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS library_v2_checks (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                organisation_id INT UNSIGNED NOT NULL,
                entity_id INT UNSIGNED NOT NULL,
                entity_type ENUM('Folder', 'File') NOT NULL,
                checks LONGTEXT NULL,

                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT 1,

                PRIMARY KEY (id),

                UNIQUE KEY uk_library_v2_checks_entity (entity_id, entity_type),
                INDEX idx_library_v2_checks_org_id (organisation_id),

                CONSTRAINT fk_library_v2_checks_organisation_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS library_v2_checks;");
        }
    }
}
