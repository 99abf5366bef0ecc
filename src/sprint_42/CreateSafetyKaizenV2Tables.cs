/*
 * Creates safety_kaizen_v2 and its child table safety_kaizen_v2_checks, which keeps a LONGTEXT
 * checks value for each parent row and organisation. The child's foreign key needs the parent, so
 * Up creates the parent first and Down drops the child first. IF NOT EXISTS makes Up leave any
 * table with the same name untouched, without checking its columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260505043216, TransactionBehavior.Default)]
public class CreateSafetyKaizenV2Tables : Migration
{
    public override void Up()
    {
        CreateSafetyKaizenV2Table();
        CreateSafetyKaizenV2ChecksTable();
    }

    private void CreateSafetyKaizenV2Table()
    {
        // site_id and category_id are required, and state is nullable. MySQL requires a foreign
        // key column to match the referenced column's size and sign, so category_id's type must
        // stay in step with category_configurations.id. status defaults to 1 when an insert omits
        // it.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS safety_kaizen_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL, -- FIXED (removed UNSIGNED)
                state VARCHAR(500) NULL,
                state_type_id INT UNSIGNED NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_safety_kaizen_v2_uid (uid),
                INDEX idx_safety_kaizen_v2_org_id (organisation_id),
                INDEX idx_safety_kaizen_v2_site_id (site_id),
                INDEX idx_safety_kaizen_v2_category_id (category_id),
                INDEX idx_safety_kaizen_v2_state_type (state_type_id),
                CONSTRAINT fk_safety_kaizen_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_safety_kaizen_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_safety_kaizen_v2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    private void CreateSafetyKaizenV2ChecksTable()
    {
        // safety_kaizen_v2_id is a signed INT to match safety_kaizen_v2.id under the same type
        // rule. In InnoDB the NO ACTION rules act like RESTRICT, so a kaizen row or an
        // organisation that still has checks rows cannot be deleted.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS safety_kaizen_v2_checks (
                id INT NOT NULL AUTO_INCREMENT,
                safety_kaizen_v2_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_safety_kaizen_v2_checks_skv2_id (safety_kaizen_v2_id),
                INDEX idx_safety_kaizen_v2_checks_org_id (organisation_id),
                CONSTRAINT fk_safety_kaizen_v2_checks_skv2_id
                    FOREIGN KEY (safety_kaizen_v2_id)
                    REFERENCES safety_kaizen_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_safety_kaizen_v2_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    public override void Down()
    {
        // The drops run child first, because dropping safety_kaizen_v2 while
        // safety_kaizen_v2_checks still references it would be rejected.
        Execute.Sql("DROP TABLE IF EXISTS safety_kaizen_v2_checks;");
        Execute.Sql("DROP TABLE IF EXISTS safety_kaizen_v2;");
    }
}
