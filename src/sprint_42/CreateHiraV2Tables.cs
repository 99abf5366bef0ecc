/*
 * Creates hira_v2 and its child table hira_checks_v2, which holds a LONGTEXT checks value for each
 * hira_v2 row and organisation. Up builds the parent before the child because the child's foreign
 * key needs hira_v2 to exist, and Down drops them in reverse order for the same reason. Both
 * creates use IF NOT EXISTS, so a table that already has that name is kept as it is, whatever its
 * columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260430121000, TransactionBehavior.Default)]
public class CreateHiraV2Tables : Migration
{
    public override void Up()
    {
        CreateHiraV2Table();
        CreateHiraChecksV2Table();
    }

    private void CreateHiraV2Table()
    {
        // site_id is nullable, so a record need not belong to a site, while organisation_id and
        // category_id are required. status defaults to 1 when an insert omits it. In InnoDB the NO
        // ACTION rules behave as RESTRICT, so deleting an organisation, location or category
        // configuration that is still referenced here fails.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS hira_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NULL,
                category_id INT NOT NULL,
                hira_state VARCHAR(500) NOT NULL,
                hira_state_type_id INT UNSIGNED NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_hira_v2_uid (uid),
                INDEX idx_hira_v2_org_id (organisation_id),
                INDEX idx_hira_v2_site_id (site_id),
                INDEX idx_hira_v2_category_id (category_id),
                INDEX idx_hira_v2_state_type (hira_state_type_id),
                CONSTRAINT fk_hira_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_hira_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_hira_v2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    private void CreateHiraChecksV2Table()
    {
        // hira_id is a signed INT to match hira_v2.id, because MySQL requires a foreign key and
        // the column it references to share size and sign. checks is nullable, so a row can be
        // created before any checks are stored.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS hira_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                hira_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_hira_checks_v2_hira_id (hira_id),
                INDEX idx_hira_checks_v2_org_id (organisation_id),
                CONSTRAINT fk_hira_checks_v2_hira_id
                    FOREIGN KEY (hira_id)
                    REFERENCES hira_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_hira_checks_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    public override void Down()
    {
        Execute.Sql("DROP TABLE IF EXISTS hira_checks_v2;");
        Execute.Sql("DROP TABLE IF EXISTS hira_v2;");
    }
}
