/*
 * Registers a Sections module in the module catalogue and creates two link tables, scoped by
 * organisation, that attach organisation_sections rows to sites (incident_locations) and to
 * departments. Up calls InsertSectionModules first, then creates section_sites and
 * section_departments. The two link tables do not reference each other, but both need
 * organisation_sections and organisations to exist, along with incident_locations or departments.
 * Down deletes the module rows and drops both tables. Repeat runs of Up insert and create nothing
 * new, thanks to the NOT EXISTS and IF NOT EXISTS guards.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260702173000)]
    public class CreateSectionAssociationTables : Migration
    {
        public override void Up()
        {
            InsertSectionModules();

            // Each row links one section to one site. Every foreign key uses NO ACTION, so a
            // section, site or organisation cannot be deleted, or have its id changed, while a row
            // here points at it. Each of the three link columns has its own index.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS section_sites (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    section_id INT NOT NULL,
                    site_id INT UNSIGNED NOT NULL,
                    organisation_id INT UNSIGNED NOT NULL,
                    created_by INT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1,
                    INDEX idx_section_sites_section_id (section_id),
                    INDEX idx_section_sites_site_id (site_id),
                    INDEX idx_section_sites_org_id (organisation_id),
                    CONSTRAINT fk_section_sites_section_id
                        FOREIGN KEY (section_id)
                        REFERENCES organisation_sections (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_section_sites_site_id
                        FOREIGN KEY (site_id)
                        REFERENCES incident_locations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_section_sites_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");

            // Same layout as section_sites, with department_id in place of site_id. Because
            // department_id references departments, a department still linked to a section cannot
            // be removed or have its id changed.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS section_departments (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    section_id INT NOT NULL,
                    department_id INT UNSIGNED NOT NULL,
                    organisation_id INT UNSIGNED NOT NULL,
                    created_by INT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1,
                    INDEX idx_section_departments_section_id (section_id),
                    INDEX idx_section_departments_dept_id (department_id),
                    INDEX idx_section_departments_org_id (organisation_id),
                    CONSTRAINT fk_section_departments_section_id
                        FOREIGN KEY (section_id)
                        REFERENCES organisation_sections (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_section_departments_dept_id
                        FOREIGN KEY (department_id)
                        REFERENCES departments (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_section_departments_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }

        private void InsertSectionModules()
        {
            // Guarded by a check for an active row with this name. Rerunning inserts nothing if an
            // active 'Sections' row exists, but an inactive row with that name does not count.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Sections', 'Sections Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Sections'
                  AND status = 1
            );
        ");

            // Relies on the previous insert: it selects the active 'Sections' catalogue row and
            // copies its id and name, with is_mandatory, is_visible and position set to 0. If
            // there is no active catalogue row, or an organisation_modules row named 'Sections'
            // already exists, it inserts nothing.
            Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 0, 0
            FROM acm_modules am
            WHERE am.name = 'Sections'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Sections'
              );
        ");

            // The app-prefixed row is added to acm_modules only.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Sections', 'App Sections Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Sections'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // Runs before the acm_modules delete. Both deletes match by name only, so pre-existing
            // or inactive rows with these names are deleted as well.
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Sections';");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN ('Sections', 'app-Sections');
        ");

            // Neither link table references the other, so their drop order is free. The tables
            // they reference are left in place.
            Execute.Sql("DROP TABLE IF EXISTS section_departments;");
            Execute.Sql("DROP TABLE IF EXISTS section_sites;");
        }
    }
}
