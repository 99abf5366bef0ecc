/*
 * Sets up Preventive Maintenance storage and registration. Up creates a maintenance table and a
 * checks table that references it by a foreign key, then registers the module in acm_modules and
 * organisation_modules. Down works in reverse: it removes constraints and indexes, then the
 * tables, then the module rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260514120000)]
    public class CreatePreventiveMaintenanceModule : Migration
    {
        public override void Up()
        {
            CreatePreventiveMaintenanceTables();
            InsertPreventiveMaintenanceModules();
        }

        /// <summary>
        /// preventive_maintenance is created before preventive_maintenance_checks because the
        /// checks table's foreign key references it; swapping the two calls would make the second
        /// CREATE fail.
        /// </summary>
        private void CreatePreventiveMaintenanceTables()
        {
            CreatePreventiveMaintenanceTable();
            CreatePreventiveMaintenanceChecksTable();
        }

        private void CreatePreventiveMaintenanceTable()
        {
            // IF NOT EXISTS makes a rerun skip an existing table without changing its columns.
            // Each foreign key column must match the type and signedness of the id it references,
            // hence INT UNSIGNED for organisation_id and site_id and signed INT for category_id.
            // With NO ACTION, deleting or re-keying a referenced organisation, site or category
            // fails while a row here points at it.
            Execute.Sql(@"
        CREATE TABLE IF NOT EXISTS preventive_maintenance (
          id INT UNSIGNED NOT NULL AUTO_INCREMENT,
          uid VARCHAR(255) NOT NULL,
          organisation_id INT UNSIGNED NOT NULL,
          site_id INT UNSIGNED NOT NULL,
          category_id INT NOT NULL,
          due_date DATETIME NULL,
          maintenance_state VARCHAR(500) NOT NULL,
          maintenance_state_type_id INT UNSIGNED NOT NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          created_by INT NOT NULL,
          modified_by INT NOT NULL,
          status TINYINT NOT NULL DEFAULT '1',
          PRIMARY KEY (id),
          INDEX FK_preventive_maintenance_org_id_idx (organisation_id),
          INDEX FK_preventive_maintenance_site_id_idx (site_id),
          INDEX FK_preventive_maintenance_category_id_idx (category_id),
          CONSTRAINT FK_preventive_maintenance_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_preventive_maintenance_site_id
            FOREIGN KEY (site_id)
            REFERENCES incident_locations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_preventive_maintenance_category_id
            FOREIGN KEY (category_id)
            REFERENCES category_configurations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION);
    ");
        }

        private void CreatePreventiveMaintenanceChecksTable()
        {
            // maintenance_id is INT UNSIGNED to match preventive_maintenance.id. checks is
            // nullable LONGTEXT, so a row can exist before any checks are recorded.
            Execute.Sql(@"
        CREATE TABLE IF NOT EXISTS preventive_maintenance_checks (
          id INT NOT NULL AUTO_INCREMENT,
          maintenance_id INT UNSIGNED NOT NULL,
          organisation_id INT UNSIGNED NOT NULL,
          checks LONGTEXT NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          created_by INT NOT NULL,
          modified_by INT NOT NULL,
          status TINYINT NOT NULL DEFAULT '1',
          PRIMARY KEY (id),
          INDEX FK_preventive_maintenance_checks_org_id_idx (organisation_id),
          INDEX FK_preventive_maintenance_checks_maintenance_id_idx (maintenance_id),
          CONSTRAINT FK_preventive_maintenance_checks_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_preventive_maintenance_checks_maintenance_id
            FOREIGN KEY (maintenance_id)
            REFERENCES preventive_maintenance (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION);
    ");
        }

        private void InsertPreventiveMaintenanceModules()
        {
            // Each insert is skipped when an active row with that name already exists, so running
            // Up again adds no duplicates. The organisation_modules insert copies id and name from
            // the active acm_modules row, so it must follow the first insert. The 'app-' entry
            // gets no organisation_modules row.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Preventive Maintenance', 'Preventive Maintenance Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Preventive Maintenance' AND status = 1
            );
        ");

            Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 1, 0
            FROM acm_modules am
            WHERE am.name = 'Preventive Maintenance'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Preventive Maintenance'
              );
        ");

            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Preventive Maintenance', 'App Preventive Maintenance Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Preventive Maintenance' AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Each foreign key is dropped before its index because MySQL refuses to drop an index
            // that a foreign key still uses. These ALTER statements have no IF EXISTS, so Down
            // fails if a table or key is already gone.
            Execute.Sql(@"ALTER TABLE preventive_maintenance_checks 
        DROP FOREIGN KEY FK_preventive_maintenance_checks_org_id;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance_checks 
        DROP INDEX FK_preventive_maintenance_checks_org_id_idx;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance_checks 
        DROP FOREIGN KEY FK_preventive_maintenance_checks_maintenance_id;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance_checks 
        DROP INDEX FK_preventive_maintenance_checks_maintenance_id_idx;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance 
        DROP FOREIGN KEY FK_preventive_maintenance_org_id;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance 
        DROP INDEX FK_preventive_maintenance_org_id_idx;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance 
        DROP FOREIGN KEY FK_preventive_maintenance_site_id;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance 
        DROP INDEX FK_preventive_maintenance_site_id_idx;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance 
        DROP FOREIGN KEY FK_preventive_maintenance_category_id;");

            Execute.Sql(@"ALTER TABLE preventive_maintenance 
        DROP INDEX FK_preventive_maintenance_category_id_idx;");

            Execute.Sql("DROP TABLE IF EXISTS preventive_maintenance_checks;");
            Execute.Sql("DROP TABLE IF EXISTS preventive_maintenance;");

            // Module rows are deleted by name alone, so matching rows of any status are removed,
            // including ones present before Up.
            Execute.Sql(@"DELETE FROM organisation_modules 
            WHERE modules = 'Preventive Maintenance';");

            Execute.Sql(@"DELETE FROM acm_modules WHERE name 
            IN ('Preventive Maintenance', 'app-Preventive Maintenance');");
        }
    }
}
