/*
 * Creates the v2 work permit schema: work_permits_v2 is the parent, work_permit_job_types_v2 links
 * a permit to categories, and work_permit_checks_v2 holds check content per permit. Both child
 * tables reference work_permits_v2, so Up creates it first; the two children do not depend on each
 * other. Down drops both children and then the parent. Every CREATE uses IF NOT EXISTS, so an
 * existing table of the same name is left untouched.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

[Migration(260414113000)]
public class CreateWorkPermitV2Tables : Migration
{
    public override void Up()
    {
        // This call must come first, because the other two tables' foreign keys cannot be created
        // while work_permits_v2 is missing.
        CreateWorkPermitsV2Table();
        CreateWorkPermitJobTypesV2Table();
        CreateWorkPermitChecksV2Table();
    }

    /// <summary>
    /// id is a signed INT here, so the child work_permit_id columns are signed INT too, meeting
    /// MySQL's type match for foreign keys. uid is indexed but not unique, so duplicate values are
    /// accepted. start_date and end_date are required and due_date is optional; nothing here checks
    /// that end_date comes after start_date.
    /// </summary>
    private void CreateWorkPermitsV2Table()
    {
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS work_permits_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                due_date DATETIME NULL,
                start_date DATETIME NOT NULL,
                end_date DATETIME NOT NULL,
                work_permit_state VARCHAR(500) NOT NULL,
                work_permit_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_work_permits_v2_uid (uid),
                INDEX idx_work_permits_v2_org_id (organisation_id),
                INDEX idx_work_permits_v2_site_id (site_id),
                INDEX idx_work_permits_v2_state_type (work_permit_state_type_id),
                CONSTRAINT fk_work_permits_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_work_permits_v2_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    /// <summary>
    /// A permit may have several check rows, since work_permit_id is only indexed; checks is a
    /// nullable LONGTEXT.
    /// </summary>
    private void CreateWorkPermitChecksV2Table()
    {
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS work_permit_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                work_permit_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_work_permit_checks_v2_wp_id (work_permit_id),
                INDEX idx_work_permit_checks_v2_org_id (organisation_id),
                CONSTRAINT fk_work_permit_checks_v2_wp_id
                    FOREIGN KEY (work_permit_id)
                    REFERENCES work_permits_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_work_permit_checks_v2_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    /// <summary>
    /// Each row ties one permit to one category_configurations row, and no unique index covers the
    /// pair, so it can be stored more than once. Unlike the other two tables, created_by and
    /// modified_by here are nullable and unsigned, and modified_on may be NULL.
    /// </summary>
    private void CreateWorkPermitJobTypesV2Table()
    {
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS work_permit_job_types_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                work_permit_id INT NOT NULL,
                category_id INT NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT UNSIGNED NULL,
                modified_by INT UNSIGNED NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_work_permit_job_types_v2_wp_id (work_permit_id),
                INDEX idx_work_permit_job_types_v2_category_id (category_id),
                CONSTRAINT fk_work_permit_job_types_v2_wp_id
                    FOREIGN KEY (work_permit_id)
                    REFERENCES work_permits_v2 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_work_permit_job_types_v2_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
    }

    /// <summary>
    /// The children go before work_permits_v2 because InnoDB will not drop a table that a foreign
    /// key still references; IF EXISTS lets Down finish when a table is already gone.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"DROP TABLE IF EXISTS work_permit_checks_v2;");
        Execute.Sql(@"DROP TABLE IF EXISTS work_permit_job_types_v2;");
        Execute.Sql(@"DROP TABLE IF EXISTS work_permits_v2;");
    }
}
