/*
 * Creates the Last Minute Risk Assessment record table and its checks table, which points at a
 * record through last_minute_risk_assessment_id. Its version sorts just after
 * AddLastMinuteRiskAssessmentModule, and FluentMigrator applies migrations in ascending version
 * order, so the module rows exist before these tables. Up creates the parent before the child, and
 * Down drops them in the opposite order. The module rows are left for the other migration's Down
 * to remove.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_59;

[Migration(260915160500)]
public class CreateLastMinuteRiskAssessmentTables : Migration
{
    public override void Up()
    {
        CreateLastMinuteRiskAssessmentTable();
        CreateLastMinuteRiskAssessmentChecksTable();
    }

    private void CreateLastMinuteRiskAssessmentTable()
    {
        // The columns, indexes and foreign keys follow the same layout as loto_devices. The
        // unsigned organisation_id and site_id must keep the type and signedness of the keys they
        // reference, or MySQL rejects the foreign keys. IF NOT EXISTS lets a rerun pass, but it
        // does not update a table that already exists with other columns.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS last_minute_risk_assessment (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,

                last_minute_risk_assessment_state VARCHAR(500) NOT NULL,
                last_minute_risk_assessment_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_last_minute_risk_assessment_uid (uid),
                INDEX idx_last_minute_risk_assessment_org_id (organisation_id),
                INDEX idx_last_minute_risk_assessment_site_id (site_id),
                INDEX idx_last_minute_risk_assessment_category_id (category_id),
                INDEX idx_last_minute_risk_assessment_state_type (last_minute_risk_assessment_state_type_id),
                CONSTRAINT fk_last_minute_risk_assessment_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_last_minute_risk_assessment_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_last_minute_risk_assessment_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    private void CreateLastMinuteRiskAssessmentChecksTable()
    {
        // last_minute_risk_assessment_id is INT NOT NULL to match the parent's id column. The
        // parent table must already exist for this foreign key to resolve, which is why Up calls
        // this method second. The LONGTEXT columns are nullable, so a check row can be created
        // before any of them is filled.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS last_minute_risk_assessment_checks (
             id INT NOT NULL AUTO_INCREMENT,
             last_minute_risk_assessment_id INT NOT NULL,
             organisation_id INT UNSIGNED NOT NULL,
             checks LONGTEXT NULL,
             action_checks LONGTEXT NULL,
             list_page_checks LONGTEXT NULL,
             transition_history LONGTEXT NULL,
             created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
             modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
             created_by INT NOT NULL,
             modified_by INT NOT NULL,
             status TINYINT NOT NULL DEFAULT '1',
             PRIMARY KEY (id),
             INDEX idx_last_minute_risk_assessment_checks_lmra_id 
                (last_minute_risk_assessment_id),
             INDEX idx_last_minute_risk_assessment_checks_org_id (organisation_id),
             CONSTRAINT fk_last_minute_risk_assessment_checks_lmra_id
                    FOREIGN KEY (last_minute_risk_assessment_id)
                    REFERENCES last_minute_risk_assessment (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_last_minute_risk_assessment_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    public override void Down()
    {
        // The checks table is dropped first because its foreign key blocks dropping the parent
        // table.
        Execute.Sql("DROP TABLE IF EXISTS last_minute_risk_assessment_checks;");
        Execute.Sql("DROP TABLE IF EXISTS last_minute_risk_assessment;");
    }
}
