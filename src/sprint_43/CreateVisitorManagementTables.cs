/*
 * Sets up visitor management. Up creates the visitor_management table, then
 * visitor_management_checks, which stores LONGTEXT checks and transition history tied to a
 * visitor_management row, then registers the module in acm_modules and organisation_modules. The
 * order matters because the checks table's foreign key points at visitor_management. Down reverses
 * this: it drops the child table before its parent and then deletes the module rows by name. Table
 * creation uses IF NOT EXISTS and each insert has a NOT EXISTS guard, so repeating Up skips
 * objects already present.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43;

[Migration(260521134822)]
public class CreateVisitorManagementTables : Migration
{
    public override void Up()
    {
        CreateVisitorManagementTable();
        CreateVisitorManagementChecksTable();
        InsertVisitorManagementModules();
    }

    private void CreateVisitorManagementTable()
    {
        // IF NOT EXISTS makes this a no-op when the table exists, even if its columns differ from
        // this definition. The NO ACTION foreign keys block deleting or renumbering an
        // organisations, incident_locations or category_configurations row while a
        // visitor_management row refers to it. modified_on defaults to the insert time but has no
        // ON UPDATE clause, so an update leaves it unchanged unless the caller sets it.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS visitor_management (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                visitor_state VARCHAR(500) NOT NULL,
                visitor_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_visitor_management_uid (uid),
                INDEX idx_visitor_management_org_id (organisation_id),
                INDEX idx_visitor_management_site_id (site_id),
                INDEX idx_visitor_management_category_id (category_id),
                INDEX idx_visitor_management_state_type (visitor_state_type_id),
                CONSTRAINT fk_visitor_management_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_visitor_management_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_visitor_management_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    private void CreateVisitorManagementChecksTable()
    {
        // visitor_management_id is a signed INT to match visitor_management.id, which the foreign
        // key requires. NO ACTION means a visitor_management row cannot be deleted while checks
        // rows refer to it.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS visitor_management_checks (
                id INT NOT NULL AUTO_INCREMENT,
                visitor_management_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                transition_history LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_visitor_management_checks_visitor_management_id
                    (visitor_management_id),
                INDEX idx_visitor_management_checks_org_id (organisation_id),
                CONSTRAINT fk_visitor_management_checks_visitor_management_id
                    FOREIGN KEY (visitor_management_id)
                    REFERENCES visitor_management (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_visitor_management_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    private void InsertVisitorManagementModules()
    {
        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'Visitor Management', 'Visitor Management Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'Visitor Management'
                  AND status = 1
            );
        ");

        // Unlike the other module registrations in this set, this link is inserted with is_visible
        // 0, so the module starts hidden. It reads the id of the acm_modules row inserted just
        // before.
        Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 0, 0
            FROM acm_modules am
            WHERE am.name = 'Visitor Management'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'Visitor Management'
              );
        ");

        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Visitor Management', 'App Visitor Management Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-Visitor Management'
                  AND status = 1
            );
        ");
    }

    public override void Down()
    {
        // The checks table is dropped first because its foreign key would block dropping
        // visitor_management while it exists.
        Execute.Sql("DROP TABLE IF EXISTS visitor_management_checks;");
        Execute.Sql("DROP TABLE IF EXISTS visitor_management;");

        Execute.Sql("DELETE FROM organisation_modules WHERE modules = 'Visitor Management';");

        // Deletes by name whatever the status, so rows that existed before Up ran are removed as
        // well.
        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN ('Visitor Management', 'app-Visitor Management');
        ");
    }
}
