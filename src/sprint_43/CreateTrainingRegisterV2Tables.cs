/*
 * Creates training_register_v2 for register records and training_register_checks_v2 for their
 * checks and transition history, linked through training_register_id by index only, with no
 * foreign key. Both statements use IF NOT EXISTS, so an existing table of the same name is kept as
 * it is.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260520110000)]
    public class CreateTrainingRegisterV2Tables : Migration
    {
        public override void Up()
        {
            // In MySQL, utf8 means the three-byte character set, so four-byte characters are
            // rejected or lost. modified_on starts at the insert time and has no ON UPDATE clause,
            // so it changes only when the writer sets it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_register_v2 (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT UNSIGNED NOT NULL,
                training_register_name VARCHAR(255) NOT NULL,
                start_date DATETIME NOT NULL,
                end_date DATETIME NULL,
                training_register_state VARCHAR(500) NOT NULL,
                training_register_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_register_v2_uid (uid),
                INDEX idx_training_register_v2_org_id (organisation_id),
                INDEX idx_training_register_v2_site_id (site_id),
                INDEX idx_training_register_v2_category_id (category_id),
                INDEX idx_training_register_v2_state_type (training_register_state_type_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");

            // training_register_id carries the parent's INT UNSIGNED type and an index for queries
            // by register. checks and transition_history are nullable, so a row may be created
            // before either is filled.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_register_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                training_register_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                transition_history LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_register_checks_v2_training_register_id (training_register_id),
                INDEX idx_training_register_checks_v2_org_id (organisation_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // As the reverse of Up, the checks table goes first, and IF EXISTS keeps Down from
            // failing if a table is already absent.
            Execute.Sql("DROP TABLE IF EXISTS training_register_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS training_register_v2;");
        }
    }
}
