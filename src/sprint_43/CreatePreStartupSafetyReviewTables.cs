/*
 * Sets up pre-startup safety reviews: a pre_startup_safety_reviews table, a
 * pre_startup_safety_review_checks table keyed to it, and the module registration rows. Up creates
 * the tables first, parent ahead of child for the foreign key, then runs three guarded inserts.
 * Down works in the opposite order: organisation_modules row, catalogue rows, child table, parent
 * table. A later migration in this set adds category_id to the reviews table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260501150000, TransactionBehavior.None)]
	public class CreatePreStartupSafetyReviewTables : Migration
	{
		public override void Up()
		{
			CreatePreStartupSafetyReviewsTable();
			CreatePreStartupSafetyReviewChecksTable();
			InsertPssrModules();
		}

		private void CreatePreStartupSafetyReviewsTable()
		{
			// Unlike the pmc_v2 and breakdown_maintenance tables, the state columns here are
			// nullable, so a review can be stored before it has a state. department_id and moc_id
			// have no index or foreign key, so the database never checks what they point to;
			// location is free text. Only organisation_id and site_id are enforced, both with NO
			// ACTION, which blocks deleting a referenced organisation or site.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS pre_startup_safety_reviews (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                location VARCHAR(255) NULL,
                department_id INT UNSIGNED NULL,
                moc_id INT UNSIGNED NULL,
                pssr_state VARCHAR(500) NULL,
                pssr_state_type_id INT UNSIGNED NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),

                INDEX idx_pssr_uid (uid),
                INDEX idx_pssr_org_id (organisation_id),
                INDEX idx_pssr_site_id (site_id),
                INDEX idx_pssr_state_type (pssr_state_type_id),

                CONSTRAINT fk_pssr_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,

                CONSTRAINT fk_pssr_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION

            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		private void CreatePreStartupSafetyReviewChecksTable()
		{
			// pssr_id is signed INT to match pre_startup_safety_reviews.id. Unlike the pmc and
			// breakdown checks tables, this one has no transition_history column.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS pre_startup_safety_review_checks (
                id INT NOT NULL AUTO_INCREMENT,
                pssr_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),

                INDEX idx_pssr_checks_pssr_id (pssr_id),
                INDEX idx_pssr_checks_org_id (organisation_id),

                CONSTRAINT fk_pssr_checks_pssr_id
                    FOREIGN KEY (pssr_id)
                    REFERENCES pre_startup_safety_reviews (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,

                CONSTRAINT fk_pssr_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION

            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		/// <summary>
		/// Same three steps as the other module migrations: an active catalogue row, then an
		/// organisation_modules row copied from it with is_mandatory, is_visible and position all
		/// 0, then the active 'app-' row. The second insert selects from acm_modules, so it depends
		/// on the first. The NOT EXISTS guards let Up rerun without duplicates, but the acm_modules
		/// guards only count status = 1 rows.
		/// </summary>
		private void InsertPssrModules()
		{
			Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Pre Startup Safety Review',
                   'Pre Startup Safety Review Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Pre Startup Safety Review'
                  AND status = 1
            );
        ");

			Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Pre Startup Safety Review'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Pre Startup Safety Review'
              );
        ");

			Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Pre Startup Safety Review',
                   'App Pre Startup Safety Review Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Pre Startup Safety Review'
                  AND status = 1
            );
        ");
		}

		public override void Down()
		{
			Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Pre Startup Safety Review'
            );
        ");

			Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Pre Startup Safety Review',
                'app-Pre Startup Safety Review'
            );
        ");

			// The child table is dropped before pre_startup_safety_reviews because its foreign key
			// blocks dropping the parent first.
			Execute.Sql("DROP TABLE IF EXISTS pre_startup_safety_review_checks;");
			Execute.Sql("DROP TABLE IF EXISTS pre_startup_safety_reviews;");
		}
	}
}
