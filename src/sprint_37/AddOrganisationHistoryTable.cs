/*
 * Creates organisation_history, a comment log keyed to organisations through entity_id, where each
 * row records the comment text, who commented and when. Because the foreign key cascades on
 * delete, removing an organisation also removes its history rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260220122500)]
    public class AddOrganisationHistoryTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
        CREATE TABLE organisation_history (
            id INT(11) NOT NULL AUTO_INCREMENT,
            entity_id INT(11) UNSIGNED NOT NULL,
            comments MEDIUMTEXT NULL,
            created_on DATETIME NOT NULL,
            modified_on DATETIME NULL,
            created_by INT(10) UNSIGNED NOT NULL,
            modified_by INT(10) UNSIGNED NULL,
            status TINYINT(3) UNSIGNED NOT NULL,
            commented_by INT(10) UNSIGNED NOT NULL,
            PRIMARY KEY (id),
            INDEX idx_oh_entity_id (entity_id),
            INDEX idx_oh_commented_by (commented_by),
            INDEX idx_oh_created_on (created_on),
            CONSTRAINT fk_oh_entity_id 
                FOREIGN KEY (entity_id) 
                REFERENCES organisations(id)
                ON DELETE CASCADE
        );
        ");
        }

        public override void Down()
        {
            // The foreign key goes first because MySQL will not drop idx_oh_entity_id while a
            // foreign key still needs it. The indexes are then dropped before the table, which IF
            // EXISTS removes last.
            Execute.Sql(@"
        ALTER TABLE organisation_history 
        DROP FOREIGN KEY fk_oh_entity_id;
        ");
            Execute.Sql(@"
        DROP INDEX idx_oh_entity_id ON organisation_history;
        DROP INDEX idx_oh_commented_by ON organisation_history;
        DROP INDEX idx_oh_created_on ON organisation_history;
        ");
            Execute.Sql(@"
        DROP TABLE IF EXISTS organisation_history;
        ");
        }
    }
}
