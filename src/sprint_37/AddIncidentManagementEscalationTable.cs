/*
 * Creates the incident_escalations table, whose rows record an incident's escalation level, the
 * users it was sent from and to, when it was sent and when the next one is due. Down drops the
 * table and every row in it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37;

[Migration(260303120000)]
public class AddIncidentManagementEscalationTable : Migration
{
    public override void Up()
    {
        // IF NOT EXISTS lets a rerun succeed, but a table that is already present with a different
        // shape is left unchanged. Only org_id carries a foreign key; incident_id is indexed and
        // the user columns are plain values with no constraint.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS incident_escalations (
                id INT(10) UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
                incident_id INT(10) UNSIGNED NOT NULL,
                org_id INT(10) UNSIGNED NOT NULL,
                escalation_level INT NOT NULL DEFAULT 0 
                    COMMENT 'Current escalation level (0 = assigned user, 1+ = reporting managers)',
                escalated_from_user_id INT(10) UNSIGNED NULL 
                    COMMENT 'User from whom escalation was sent',
                escalated_to_user_id INT(10) UNSIGNED NULL 
                    COMMENT 'User to whom escalation was sent',
                escalated_at DATETIME NULL 
                    COMMENT 'When the escalation was sent',
                next_escalation_at DATETIME NULL 
                    COMMENT 'When the next escalation should occur',
                escalation_status ENUM('Pending', 'Resolved', 'MaxLevelReached') 
                    NOT NULL DEFAULT 'Pending',
                created_on DATETIME NOT NULL,
                created_by INT(10) UNSIGNED NOT NULL,
                modified_on DATETIME NULL,
                modified_by INT(10) UNSIGNED NULL,
                status TINYINT(1) NOT NULL DEFAULT 1 
                    COMMENT '1 = Active, 0 = Inactive',
                
                INDEX idx_incident_id (incident_id),
                INDEX idx_org_id (org_id),
                INDEX idx_escalation_status (escalation_status),
                INDEX idx_next_escalation_at (next_escalation_at),
                INDEX idx_status (status),
                
                CONSTRAINT fk_incident_escalations_org_id FOREIGN KEY (org_id)
                    REFERENCES organisations(id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
        ");
    }

    /// <summary>
    /// IF EXISTS lets Down run when the table is already gone.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
            DROP TABLE IF EXISTS incident_escalations;
        ");
    }
}
