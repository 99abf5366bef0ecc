/*
 * Creates two tables for precast data. precast_elements holds one row per element, with its
 * dimensions, quantities, planned and actual cast, dispatch and erection dates, remarks and a JSON
 * column of extra attributes. precast_column_registry holds per-organisation column definitions
 * keyed by element type. Up calls the two private creators in turn and Down drops both. Neither
 * table references the other; both reference organisations through org_id.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_50
{
    [Migration(260710103227)]
    public class AddPrecastTables : Migration
    {
        public override void Up()
        {
            // There is no foreign key between the two tables, so this order is not required. Each
            // uses IF NOT EXISTS, so a table that already exists is left as it is, even if its
            // columns differ.
            CreatePrecastElementsTable();
            CreatePrecastColumnRegistryTable();
        }

        private void CreatePrecastElementsTable()
        {
            // The unique index on (org_id, unique_id) rejects a second row with the same pair,
            // while other organisations may reuse the same unique_id. vol_m3 and tonnage_mt are
            // DECIMAL(10,3): up to 7 digits before the point and 3 after, e.g. 1234567.891.
            // `level` is backticked so it is read as a column name. project_id and tower_id have
            // no foreign key, so their values are not checked. created_by and modified_by have no
            // default and must be given on insert. The date indexes all lead with org_id.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS precast_elements (
                id BIGINT NOT NULL AUTO_INCREMENT,
                org_id INT UNSIGNED NOT NULL,
                project_id INT UNSIGNED NULL,
                tower_id INT UNSIGNED NULL,
                element_type VARCHAR(30) NOT NULL,
                unique_id VARCHAR(50) NOT NULL,
                sd_id VARCHAR(50) NULL,
                full_id VARCHAR(100) NULL,
                `level` VARCHAR(30) NULL,
                length INT NULL,
                width INT NULL,
                thickness INT NULL,
                vol_m3 DECIMAL(10,3) NULL,
                tonnage_mt DECIMAL(10,3) NULL,
                pour VARCHAR(30) NULL,
                grade VARCHAR(20) NULL,
                plan_cast_date DATE NULL,
                casted_date DATE NULL,
                plan_dispatch_date DATE NULL,
                dispatch_date DATE NULL,
                planned_erection_date DATE NULL,
                erection_date DATE NULL,
                casting_remarks VARCHAR(500) NULL,
                dispatch_remarks VARCHAR(500) NULL,
                erection_remarks VARCHAR(500) NULL,
                custom_attrs JSON NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_precast_elements_org_id (org_id),
                INDEX idx_precast_elements_org_type (org_id, element_type),
                UNIQUE INDEX uq_precast_elements_org_unique_id (org_id, unique_id),
                INDEX idx_precast_elements_org_casted (org_id, casted_date),
                INDEX idx_precast_elements_org_dispatch (org_id, dispatch_date),
                INDEX idx_precast_elements_org_erection (org_id, erection_date),
                CONSTRAINT fk_precast_elements_org_id
                    FOREIGN KEY (org_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreatePrecastColumnRegistryTable()
        {
            // Each (org_id, element_type, `key`) triple can appear only once, so an organisation
            // defines a given column key at most once per element type. `key` is backticked
            // because KEY is a reserved word. visible defaults to 1 and sort_order may be NULL.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS precast_column_registry (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                org_id INT UNSIGNED NOT NULL,
                element_type VARCHAR(30) NOT NULL,
                `key` VARCHAR(60) NOT NULL,
                label VARCHAR(100) NOT NULL,
                data_type VARCHAR(15) NULL,
                column_class VARCHAR(15) NULL,
                visible TINYINT NOT NULL DEFAULT '1',
                sort_order SMALLINT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_precast_column_registry_org_id (org_id),
                UNIQUE INDEX uq_precast_column_registry_org_type_key (org_id, element_type, `key`),
                CONSTRAINT fk_precast_column_registry_org_id
                    FOREIGN KEY (org_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Drop order does not matter here, since neither table references the other.
            Execute.Sql("DROP TABLE IF EXISTS precast_column_registry;");
            Execute.Sql("DROP TABLE IF EXISTS precast_elements;");
        }
    }
}
