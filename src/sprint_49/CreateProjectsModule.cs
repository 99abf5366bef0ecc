/*
 * Registers a Projects module in the module catalogue and creates a projects table plus a
 * project_sites table that links projects to incident_locations rows, all as raw SQL run through
 * Execute.Sql. Up calls InsertProjectModules first, then creates projects before project_sites,
 * because the second table's foreign key needs the first. Down undoes both halves: it removes the
 * module rows, then drops the child table before its parent. The inserts are guarded by NOT EXISTS
 * and the tables by IF NOT EXISTS, so running Up again against a database that already has them
 * adds nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number and records it once
    /// applied, so it must stay unique among the project's migrations.
    /// </summary>
    [Migration(260706105700)]
    public class CreateProjectsModule : Migration
    {
        public override void Up()
        {
            // Module rows go in before any table is created. Within InsertProjectModules the three
            // inserts must keep their order, because the second one reads the row that the first
            // one writes.
            InsertProjectModules();

            // organisation_id must match an existing organisations row. NO ACTION on both delete
            // and update means an organisation that a project still references cannot be deleted
            // or have its id changed.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS projects (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    project_name VARCHAR(255) NOT NULL,
                    description TEXT,
                    organisation_id INT UNSIGNED NOT NULL,
                    created_by INT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1,
                    INDEX idx_projects_org_id (organisation_id),
                    CONSTRAINT fk_projects_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");

            // Each row ties one project to one site within an organisation. Project, site and
            // organisation each get a plain index, so lookups from any of the three sides are
            // indexed.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS project_sites (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    project_id INT NOT NULL,
                    site_id INT UNSIGNED NOT NULL,
                    organisation_id INT UNSIGNED NOT NULL,
                    created_by INT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1,
                    INDEX idx_project_sites_project_id (project_id),
                    INDEX idx_project_sites_site_id (site_id),
                    INDEX idx_project_sites_org_id (organisation_id),
                    CONSTRAINT fk_project_sites_project_id
                        FOREIGN KEY (project_id)
                        REFERENCES projects (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_project_sites_site_id
                        FOREIGN KEY (site_id)
                        REFERENCES incident_locations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_project_sites_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }

        private void InsertProjectModules()
        {
            // Adds the catalogue row only when no active row named 'Projects' exists. A row with
            // that name but a status other than 1 does not block the insert.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Projects', 'Projects Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Projects'
                  AND status = 1
            );
        ");

            // Copies the active catalogue row into organisation_modules, reusing its id as this
            // table's id and setting is_mandatory, is_visible and position to 0. If a 'Projects'
            // row already exists here, whatever its id, nothing is inserted.
            Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 0, 0
            FROM acm_modules am
            WHERE am.name = 'Projects'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Projects'
              );
        ");

            // 'app-Projects' goes only into acm_modules, not into organisation_modules.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Projects', 'App Projects Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Projects'
                  AND status = 1
            );
        ");
        }

        public override void Down()
        {
            // organisation_modules rows are deleted before the acm_modules rows whose ids they
            // copied. Both deletes match on name alone, so rows with these names that existed
            // before Up, and inactive ones, are removed too.
            Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Projects';");

            Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN ('Projects', 'app-Projects');
        ");

            // project_sites is dropped first because its foreign key references projects, and
            // MySQL refuses to drop a table that another table still references.
            Execute.Sql("DROP TABLE IF EXISTS project_sites;");
            Execute.Sql("DROP TABLE IF EXISTS projects;");
        }
    }
}
