/*
 * Creates the inspections_v2 table and its child table inspection_checks_v2, both linked by
 * foreign keys to organisations; inspections_v2 is also linked to sites and categories. Up creates
 * the parent first because the child's foreign key references it. Down drops the tables in reverse
 * order for the same reason.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{

 /// <summary>
 /// This version is higher than 260417140000, so it runs after AddInspectionV2Module and after
 /// AddModuleTablesAssociationTable.
 /// </summary>
 [Migration(260417143000)]
    public class CreateInspectionV2Tables : Migration
    {
        public override void Up()
        {
            // The order matters: inspection_checks_v2 cannot be created before inspections_v2
            // exists.
            CreateInspectionsV2Table();
            CreateInspectionChecksV2Table();
        }

        private void CreateInspectionsV2Table()
        {
            // InnoDB requires each foreign key column to have the same integer type and sign as
            // the column it references, so changing INT UNSIGNED or INT here can make the CREATE
            // fail. uid is indexed but not unique. NO ACTION behaves like RESTRICT in InnoDB, so a
            // referenced organisation, site or category cannot be deleted while an inspection
            // points at it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS inspections_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT NOT NULL,
                due_date DATETIME NULL,
                inspection_state VARCHAR(500) NOT NULL,
                inspection_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_inspections_v2_uid (uid),
                INDEX idx_inspections_v2_org_id (organisation_id),
                INDEX idx_inspections_v2_site_id (site_id),
                INDEX idx_inspections_v2_category_id (category_id),
                INDEX idx_inspections_v2_state_type (inspection_state_type_id),
                CONSTRAINT fk_inspections_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_inspections_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_inspections_v2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        private void CreateInspectionChecksV2Table()
        {
            // checks is a nullable LONGTEXT column. The foreign key to inspections_v2 blocks
            // deleting an inspection while check rows still reference it, since NO ACTION acts as
            // RESTRICT.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS inspection_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                inspection_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_inspection_checks_v2_inspection_id (inspection_id),
                INDEX idx_inspection_checks_v2_org_id (organisation_id),
                CONSTRAINT fk_inspection_checks_v2_inspection_id
                    FOREIGN KEY (inspection_id)
                    REFERENCES inspections_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_inspection_checks_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // The child table is dropped first, because dropping inspections_v2 while
            // inspection_checks_v2 still references it would fail.
            Execute.Sql("DROP TABLE IF EXISTS inspection_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS inspections_v2;");
        }
    }
}
