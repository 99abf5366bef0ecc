/*
 * Creates pmc_v2 for per-site records carrying a state and state type, and pmc_checks_v2 for check
 * data and transition history tied to one pmc_v2 row through pmc_id. Up calls the two helpers
 * parent first because pmc_checks_v2 declares a foreign key to pmc_v2, and Down drops them child
 * first. Both use CREATE TABLE IF NOT EXISTS, so a table that is already present is kept as it is.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260512090500, TransactionBehavior.None)]
	public class CreatePmcV2Tables : Migration
	{
		public override void Up()
		{
			CreatePmcV2Table();
			CreatePmcChecksV2Table();
		}

		private void CreatePmcV2Table()
		{
			// pmc_state (VARCHAR(500)) and pmc_state_type_id are both required. The three foreign
			// keys use NO ACTION, which InnoDB treats as RESTRICT: a referenced organisation, site
			// or category cannot be deleted or have its id changed while pmc_v2 rows point to it.
			// Keep the id column types as they are, because InnoDB rejects a foreign key whose
			// integer type or signedness differs from the referenced column.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS pmc_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                due_date DATETIME NULL,
                pmc_state VARCHAR(500) NOT NULL,
                pmc_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_pmc_v2_uid (uid),
                INDEX idx_pmc_v2_org_id (organisation_id),
                INDEX idx_pmc_v2_site_id (site_id),
                INDEX idx_pmc_v2_category_id (category_id),
                INDEX idx_pmc_v2_state_type (pmc_state_type_id),
                CONSTRAINT fk_pmc_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_pmc_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_pmc_v2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		private void CreatePmcChecksV2Table()
		{
			// pmc_id is signed INT because pmc_v2.id is. pmc_id is indexed but not unique, so one
			// pmc_v2 row can have any number of check rows.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS pmc_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                pmc_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                transition_history LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_pmc_checks_v2_pmc_id (pmc_id),
                INDEX idx_pmc_checks_v2_org_id (organisation_id),
                CONSTRAINT fk_pmc_checks_v2_pmc_id
                    FOREIGN KEY (pmc_id)
                    REFERENCES pmc_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_pmc_checks_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		public override void Down()
		{
			Execute.Sql("DROP TABLE IF EXISTS pmc_checks_v2;");
			Execute.Sql("DROP TABLE IF EXISTS pmc_v2;");
		}
	}
}
