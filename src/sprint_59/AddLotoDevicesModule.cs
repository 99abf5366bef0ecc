/*
 * Registers the LotoDevices module and creates its two tables. Up inserts the web and app-
 * catalogue rows, then links the web row into organisation_modules by copying its id and name. It
 * then creates loto_devices and loto_device_checks, and each check row points at a device through
 * a foreign key. The module inserts are skipped when an active row already exists, and the tables
 * use IF NOT EXISTS, so a rerun changes nothing. An existing table of a different shape is left as
 * it is. Down undoes the steps in reverse: child table, parent table, organisation entry,
 * catalogue rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_59;

/// <summary>
/// Adds the LotoDevices ACM module and its dedicated devices/checks tables.
///
/// Forward : 260911110000
/// </summary>
[Migration(260911110000)]
public class AddLotoDevicesModule : Migration
{
    public override void Up()
    {
        CreateModuleRows();
        CreateLotoDevicesTable();
        CreateLotoDeviceChecksTable();
    }

    private void CreateModuleRows()
    {
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'LotoDevices',
                   'LotoDevices Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'LotoDevices'
                  AND status = 1
            );
        ");

        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-LotoDevices',
                   'App LotoDevices Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-LotoDevices'
                  AND status = 1
            );
        ");

        // This runs after both catalogue inserts because it selects the id from acm_modules. If
        // there is no active LotoDevices row, it inserts nothing. The new entry starts not
        // mandatory, not visible and at position 0.
        Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'LotoDevices'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = am.name
              );
        ");
    }

    private void CreateLotoDevicesTable()
    {
        // MySQL requires each foreign key column to match the referenced key in type and
        // signedness. That is why organisation_id and site_id are INT UNSIGNED while category_id
        // is a signed INT. Change them only together with the columns they reference. In InnoDB,
        // ON DELETE NO ACTION rejects deleting an organisation, site or category while a device
        // still refers to it. modified_on gets its default only on insert, because no ON UPDATE
        // clause is given.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS loto_devices (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                loto_devices_state VARCHAR(500) NOT NULL,
                loto_devices_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_loto_devices_uid (uid),
                INDEX idx_loto_devices_org_id (organisation_id),
                INDEX idx_loto_devices_site_id (site_id),
                INDEX idx_loto_devices_category_id (category_id),
                INDEX idx_loto_devices_state_type (loto_devices_state_type_id),
                CONSTRAINT fk_loto_devices_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_loto_devices_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_loto_devices_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    private void CreateLotoDeviceChecksTable()
    {
        // loto_device_id is INT NOT NULL to match loto_devices.id. This table must be created
        // after loto_devices so that its foreign key can resolve.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS loto_device_checks (
                id INT NOT NULL AUTO_INCREMENT,
                loto_device_id INT NOT NULL,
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
                INDEX idx_loto_device_checks_loto_device_id (loto_device_id),
                INDEX idx_loto_device_checks_org_id (organisation_id),
                CONSTRAINT fk_loto_device_checks_loto_device_id
                    FOREIGN KEY (loto_device_id)
                    REFERENCES loto_devices (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_loto_device_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    public override void Down()
    {
        // The checks table is dropped first because its foreign key references loto_devices, which
        // blocks dropping that table while the key exists.
        Execute.Sql("DROP TABLE IF EXISTS loto_device_checks;");
        Execute.Sql("DROP TABLE IF EXISTS loto_devices;");
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules = 'LotoDevices';
        ");
        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'LotoDevices',
                'app-LotoDevices'
            );
        ");
    }
}
