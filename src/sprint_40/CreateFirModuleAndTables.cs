/*
 * Registers the FIR module and creates its two tables: fir holds one row per report, keyed to an
 * organisation, site and category, and fir_checks holds check content tied to a fir row. Up runs
 * three steps in a fixed order: module rows, then fir, then fir_checks, which needs fir to exist
 * for its foreign key. Down undoes them in reverse, tables first and module rows last.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

[Migration(260409120000)]
public class CreateFirModuleAndTables : Migration
{
    public override void Up()
    {
        InsertFirModules();
        CreateFirsTable();
        CreateFirsChecksTable();
    }

    /// <summary>
    /// Each insert runs only when no matching row exists, so Up can be repeated without duplicates.
    /// An acm_modules row named FIR with a status other than 1 does not block a new insert, because
    /// the checks filter on status = 1. The organisation_modules row copies the module's id and
    /// name, so it depends on the first insert, and app-FIR gets no such link.
    /// </summary>
    private void InsertFirModules()
    {
        // Insert core FIR module
        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'FIR', 'FIR Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'FIR' AND status = 1
            );
        ");

        // Link FIR module to organisations
        Execute.Sql(@"
            INSERT INTO organisation_modules (id, modules, is_mandatory, is_visible, position)
            SELECT am.id, am.name, 0, 1, 0
            FROM acm_modules am
            WHERE am.name = 'FIR'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM organisation_modules om
                  WHERE om.modules = 'FIR'
              );
        ");

        // Insert App-specific FIR module
        Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-FIR', 'App FIR Module', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules
                WHERE name = 'app-FIR' AND status = 1
            );
        ");
    }

    /// <summary>
    /// IF NOT EXISTS makes this a no-op when a fir table already exists, even one with a different
    /// layout. With NO ACTION on every key, an organisation, site or category cannot be deleted
    /// while a fir row references it.
    /// </summary>
    private void CreateFirsTable()
    {
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS fir (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                uid VARCHAR(255) NOT NULL,
                description TEXT NULL,
                fir_state VARCHAR(255) NOT NULL,
                fir_state_type_id INT NULL,
                reported_by INT NOT NULL,
                fir_timestamp DATETIME NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX FK_fir_org_id_idx (organisation_id),
                INDEX FK_fir_site_id_idx (site_id),
                INDEX FK_fir_category_id_idx (category_id),
                CONSTRAINT FK_fir_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT FK_fir_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT FK_fir_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            );
        ");
    }

    /// <summary>
    /// fir_id is INT UNSIGNED to match fir.id, as a MySQL foreign key requires; a fir row can have
    /// any number of check rows because fir_id is only indexed.
    /// </summary>
    private void CreateFirsChecksTable()
    {
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS fir_checks (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                fir_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX FK_fir_checks_fir_id_idx (fir_id),
                INDEX FK_fir_checks_org_id_idx (organisation_id),
                CONSTRAINT FK_fir_checks_fir_id
                    FOREIGN KEY (fir_id)
                    REFERENCES fir (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT FK_fir_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            );
        ");
    }

    /// <summary>
    /// fir_checks is dropped before fir because its foreign key references fir. The deletes match
    /// by name only, so FIR rows in these tables are removed whatever their status.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"DROP TABLE IF EXISTS fir_checks;");
        Execute.Sql(@"DROP TABLE IF EXISTS fir;");
        Execute.Sql(@"DELETE FROM organisation_modules WHERE modules = 'FIR';");
        Execute.Sql(@"DELETE FROM acm_modules WHERE name IN ('FIR', 'app-FIR');");
    }
}
