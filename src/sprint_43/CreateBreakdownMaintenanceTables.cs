/*
 * Creates storage for breakdown maintenance: a breakdown_maintenance table of per-site records and
 * a breakdown_maintenance_checks table whose rows each point at one record. Up creates the parent
 * before the child because the child's foreign key needs the referenced table to exist, and Down
 * drops them in reverse order. CREATE TABLE IF NOT EXISTS leaves an existing table untouched, even
 * if its columns differ from these definitions.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	[Migration(260513100500, TransactionBehavior.None)]
	public class CreateBreakdownMaintenanceTables : Migration
	{
		public override void Up()
		{
			CreateBreakdownMaintenanceTable();
			CreateBreakdownMaintenanceChecksTable();
		}

		private void CreateBreakdownMaintenanceTable()
		{
			// InnoDB requires each foreign key column to have the same integer type and signedness
			// as the column it references, so organisation_id, site_id (INT UNSIGNED) and
			// category_id (INT) must stay in step with organisations, incident_locations and
			// category_configurations. uid is indexed but not unique. NO ACTION acts like RESTRICT
			// in InnoDB, so deleting a referenced organisation, site or category fails.
			// modified_on only gets its default on insert because it has no ON UPDATE clause.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS breakdown_maintenance (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                due_date DATETIME NULL,
                breakdown_maintenance_state VARCHAR(500) NOT NULL,
                breakdown_maintenance_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_breakdown_maintenance_uid (uid),
                INDEX idx_breakdown_maintenance_org_id (organisation_id),
                INDEX idx_breakdown_maintenance_site_id (site_id),
                INDEX idx_breakdown_maintenance_category_id (category_id),
                INDEX idx_breakdown_maintenance_state_type (breakdown_maintenance_state_type_id),
                CONSTRAINT fk_breakdown_maintenance_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_breakdown_maintenance_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_breakdown_maintenance_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		private void CreateBreakdownMaintenanceChecksTable()
		{
			// breakdown_maintenance_id is signed INT to match breakdown_maintenance.id. checks and
			// transition_history are nullable LONGTEXT, so a row can exist before either is
			// filled.
			Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS breakdown_maintenance_checks (
             id INT NOT NULL AUTO_INCREMENT,
             breakdown_maintenance_id INT NOT NULL,
             organisation_id INT UNSIGNED NOT NULL,
             checks LONGTEXT NULL,
             transition_history LONGTEXT NULL,
             created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
             modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
             created_by INT NOT NULL,
             modified_by INT NOT NULL,
             status TINYINT NOT NULL DEFAULT '1',
             PRIMARY KEY (id),
             INDEX idx_breakdown_maintenance_checks_breakdown_maintenance_id 
                (breakdown_maintenance_id),
             INDEX idx_breakdown_maintenance_checks_org_id (organisation_id),
             CONSTRAINT fk_breakdown_maintenance_checks_breakdown_maintenance_id
                    FOREIGN KEY (breakdown_maintenance_id)
                    REFERENCES breakdown_maintenance (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_breakdown_maintenance_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
		}

		public override void Down()
		{
			// The checks table goes first; dropping breakdown_maintenance while that foreign key
			// still points to it would fail.
			Execute.Sql("DROP TABLE IF EXISTS breakdown_maintenance_checks;");
			Execute.Sql("DROP TABLE IF EXISTS breakdown_maintenance;");
		}
	}
}
