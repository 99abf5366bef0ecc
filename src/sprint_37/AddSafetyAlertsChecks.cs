/*
 * Creates safety_alert_checks in raw MySQL, linking each row to a safety_alerts record and storing
 * its checks as LONGTEXT; Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260324150000)]
    public class AddSafetyAlertsChecks : Migration
    {
        public override void Up()
        {
            // safety_alert_id is unsigned because MySQL requires a foreign key column to match the
            // referenced column's type and sign. NO ACTION makes MySQL reject deleting or rekeying
            // an alert that still has checks.
            Execute.Sql(@"
            CREATE TABLE safety_alert_checks (
              id INT NOT NULL AUTO_INCREMENT,
              safety_alert_id INT unsigned NOT NULL,
              checks LONGTEXT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX 
                FK_alert_checks_alert_id_customer_alerts_id_idx (safety_alert_id),
              CONSTRAINT FK_alert_checks_alert_id_customer_alerts_id
                FOREIGN KEY (safety_alert_id)
                REFERENCES safety_alerts (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");
        }
        public override void Down()
        {
            // IF EXISTS lets rollback succeed even when the table was never created.
            Execute.Sql(@"
            DROP TABLE IF EXISTS safety_alert_checks;
        ");
        }
    }
}
