/*
 * Creates the notification_entities table on Up and drops it on Down, using raw SQL so the InnoDB
 * engine, utf8 charset and module_id index are set directly.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46;

[Migration(260615190000)]
public class AddNotificationEntities : Migration
{
    public override void Up()
    {
        // IF NOT EXISTS lets Up succeed when the table is already there; status defaults to 1 and
        // both timestamps default to the insert time.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS notification_entities (
                id INT NOT NULL AUTO_INCREMENT,
                module_id INT NOT NULL,
                entity_type VARCHAR(500) NOT NULL,
                variables TEXT NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_notifications_module_id (module_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    public override void Down()
    {
        Execute.Sql("DROP TABLE IF EXISTS notification_entities;");
    }
}
