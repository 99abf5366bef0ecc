/*
 * Creates periodic_health_checkup_history, a comment log whose entity_type tells whether entity_id
 * points at a health checkup or a checkup setup; Down drops its three indexes, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260128123901)]
    public class AddPeriodicCheckupHistoryTable : Migration
    {
        public override void Up()
        {
            // entity_id has no foreign key and can refer to either kind of record, so readers must
            // filter on entity_type as well; created_on has no default and must be given on
            // insert.
            Execute.Sql(@"
                CREATE TABLE periodic_health_checkup_history (
                    id INT(11) NOT NULL AUTO_INCREMENT,
                    entity_id INT(11) NOT NULL,
                    entity_type ENUM('HealthCheckup','HealthCheckupSetup') NOT NULL,
                    comments MEDIUMTEXT NULL,
                    created_on DATETIME NOT NULL,
                    status TINYINT(3) UNSIGNED NOT NULL,
                    commented_by INT(10) UNSIGNED NOT NULL,
                    PRIMARY KEY (id),
                    INDEX idx_pch_entity_id (entity_id),
                    INDEX idx_pch_commented_by (commented_by),
                    INDEX idx_pch_created_on (created_on)
                );
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                DROP INDEX idx_pch_entity_id ON periodic_health_checkup_history;
                DROP INDEX idx_pch_commented_by ON periodic_health_checkup_history;
                DROP INDEX idx_pch_created_on ON periodic_health_checkup_history;
            ");

            // IF EXISTS keeps this step from failing when the table is already gone.
            Execute.Sql(@"
                DROP TABLE IF EXISTS periodic_health_checkup_history;
            ");
        }
    }
}
