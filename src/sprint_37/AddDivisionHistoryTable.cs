/*
 * Creates division_history, a comment log tied to a division by entity_id, with entity_type
 * limited to 'Division'; Down drops its indexes, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260128181301)]
    public class AddDivisionHistoryTable : Migration
    {
        public override void Up()
        {
            // created_on has no default, so each insert must supply it; the three secondary
            // indexes serve lookups by entity, by commenter and by creation time.
            Execute.Sql(@"
        CREATE TABLE division_history (
            id INT(11) NOT NULL AUTO_INCREMENT,
            entity_id INT(11) NOT NULL,
            entity_type ENUM('Division') NOT NULL,
            comments MEDIUMTEXT NULL,
            created_on DATETIME NOT NULL,
            status TINYINT(3) UNSIGNED NOT NULL,
            commented_by INT(10) UNSIGNED NOT NULL,
            PRIMARY KEY (id),
            INDEX idx_dh_entity_id (entity_id),
            INDEX idx_dh_commented_by (commented_by),
            INDEX idx_dh_created_on (created_on)
        );
    ");
        }

        public override void Down()
        {
            Execute.Sql(@"
        DROP INDEX idx_dh_entity_id ON division_history;
        DROP INDEX idx_dh_commented_by ON division_history;
        DROP INDEX idx_dh_created_on ON division_history;
    ");

            // IF EXISTS keeps this statement from failing when the table is already gone.
            Execute.Sql(@"
        DROP TABLE IF EXISTS division_history;
    ");
        }
    }
}
