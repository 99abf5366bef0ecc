/*
 * Creates the TNI tables on InnoDB. training_tni_v2 carries organisation, site, category, name,
 * dates and state for each row, and training_tni_checks_v2 holds checks and transition_history
 * text keyed by tni_id. No foreign key joins them, so the database accepts check rows whose tni_id
 * matches no row. Because of IF NOT EXISTS, an existing table is left untouched.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260519220000)]
    public class CreateTniV2Tables : Migration
    {
        public override void Up()
        {
            // uid gets a plain, non-unique index, so the database accepts repeated uid values.
            // status defaults to 1, and end_date is the only nullable date.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_tni_v2 (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT UNSIGNED NOT NULL,
                tni_name VARCHAR(255) NOT NULL,
                start_date DATETIME NOT NULL,
                end_date DATETIME NULL,
                tni_state VARCHAR(500) NOT NULL,
                tni_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_tni_v2_uid (uid),
                INDEX idx_training_tni_v2_org_id (organisation_id),
                INDEX idx_training_tni_v2_site_id (site_id),
                INDEX idx_training_tni_v2_category_id (category_id),
                INDEX idx_training_tni_v2_state_type (tni_state_type_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");

            // tni_id has the same INT UNSIGNED type as training_tni_v2.id and an index for
            // filtering by TNI, while this table's own id is a signed INT.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_tni_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                tni_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                transition_history LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_tni_checks_v2_tni_id (tni_id),
                INDEX idx_training_tni_checks_v2_org_id (organisation_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // The checks table is dropped first, then the main table, and all rows in both are
            // lost.
            Execute.Sql("DROP TABLE IF EXISTS training_tni_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS training_tni_v2;");
        }
    }
}
