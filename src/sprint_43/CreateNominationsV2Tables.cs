/*
 * Creates two InnoDB tables. training_nominations_v2 holds each nomination's organisation, site,
 * category, dates, state text and state type id. training_nominations_checks_v2 keys its rows by
 * nomination_id and stores checks and transition_history as long text. The link between them is
 * only indexed, not a foreign key. IF NOT EXISTS makes Up skip a table that already exists, even
 * one with different columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    [Migration(260520090000)]
    public class CreateNominationsV2Tables : Migration
    {
        public override void Up()
        {
            // In MySQL, utf8 is the three-byte character set, so characters that need four bytes
            // cannot be stored. modified_on defaults to the insert time and has no ON UPDATE, so
            // it changes only when the writer sets it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_nominations_v2 (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                uid VARCHAR(100) NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                site_id INT UNSIGNED NOT NULL,
                category_id INT UNSIGNED NOT NULL,
                nomination_name VARCHAR(255) NOT NULL,
                start_date DATETIME NOT NULL,
                end_date DATETIME NULL,
                nomination_state VARCHAR(500) NOT NULL,
                nomination_state_type_id INT UNSIGNED NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_nominations_v2_uid (uid),
                INDEX idx_training_nominations_v2_org_id (organisation_id),
                INDEX idx_training_nominations_v2_site_id (site_id),
                INDEX idx_training_nominations_v2_category_id (category_id),
                INDEX idx_training_nominations_v2_state_type (nomination_state_type_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");

            // id here is a signed INT, while nomination_id uses INT UNSIGNED, the same type as
            // training_nominations_v2.id.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS training_nominations_checks_v2 (
                id INT NOT NULL AUTO_INCREMENT,
                nomination_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                checks LONGTEXT NULL,
                transition_history LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_training_nominations_checks_v2_nomination_id (nomination_id),
                INDEX idx_training_nominations_checks_v2_org_id (organisation_id)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // Down drops the checks table before the nominations table, the reverse of Up. IF
            // EXISTS lets Down run when either table is already gone.
            Execute.Sql("DROP TABLE IF EXISTS training_nominations_checks_v2;");
            Execute.Sql("DROP TABLE IF EXISTS training_nominations_v2;");
        }
    }
}
