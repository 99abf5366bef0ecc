/*
 * Creates the inventory table and a child inventory_checks table that holds long text columns per
 * inventory record. Both link to organisations, and inventory also links to sites and category
 * configurations. Up creates the parent before the child because of the foreign key, and Down
 * drops them in the opposite order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    /// <summary>
    /// Version 260529100500 is just above AddInventoryModule's 260529100000, so the module rows are
    /// registered first.
    /// </summary>
    [Migration(260529100500, TransactionBehavior.Default)]
    public class CreateInventoryTables : Migration
    {
        public override void Up()
        {
            CreateInventoryTable();
            CreateInventoryChecksTable();
        }

        /// <summary>
        /// IF NOT EXISTS makes a rerun a no-op, even when an existing table differs from this
        /// definition. The NO ACTION foreign keys behave like RESTRICT in InnoDB, so deleting an
        /// organisation, site or category still referenced by inventory rows fails. modified_on has
        /// no ON UPDATE clause, so updates must set it themselves. inventory_state_type_id is
        /// indexed but has no foreign key.
        /// </summary>
        private void CreateInventoryTable()
        {
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS inventory (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                due_date DATETIME NULL,
                inventory_state VARCHAR(500) NOT NULL,
                inventory_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_inventory_uid (uid),
                INDEX idx_inventory_org_id (organisation_id),
                INDEX idx_inventory_site_id (site_id),
                INDEX idx_inventory_category_id (category_id),
                INDEX idx_inventory_state_type (inventory_state_type_id),
                CONSTRAINT fk_inventory_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_inventory_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_inventory_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        /// <summary>
        /// inventory_id must name an existing inventory row, so this table is created after
        /// inventory. Deleting an inventory row that has checks is refused rather than cascaded.
        /// </summary>
        private void CreateInventoryChecksTable()
        {
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS inventory_checks (
             id INT NOT NULL AUTO_INCREMENT,
             inventory_id INT NOT NULL,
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
             INDEX idx_inventory_checks_inventory_id (inventory_id),
             INDEX idx_inventory_checks_org_id (organisation_id),
             CONSTRAINT fk_inventory_checks_inventory_id
                    FOREIGN KEY (inventory_id)
                    REFERENCES inventory (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_inventory_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        /// <summary>
        /// inventory_checks goes first, because MySQL will not drop inventory while it is still
        /// referenced.
        /// </summary>
        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS inventory_checks;");
            Execute.Sql("DROP TABLE IF EXISTS inventory;");
        }
    }
}
