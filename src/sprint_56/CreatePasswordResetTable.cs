/*
 * Creates password_reset_tokens, which holds one row per reset request with its token, expiry,
 * reset time, delivery medium and status; rollback drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_56;

[Migration(260827120000)]
public class CreatePasswordResetTable : Migration
{
    public override void Up()
    {
        // token is unique and at most 36 characters, so each token value finds at most one row.
        // The composite index leads with token, so a lookup that filters on token, reset_status,
        // status and expires_on can be answered from the index. The NO ACTION foreign key blocks
        // deleting a users row that still has tokens. org_id has no key, and created_on has no
        // default, so inserts must set it.
        Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS password_reset_tokens (
                id INT(10) UNSIGNED NOT NULL AUTO_INCREMENT,
                user_id INT(10) UNSIGNED NOT NULL,
                org_id INT(10) UNSIGNED NULL,
                organisation_name VARCHAR(255) NULL,
                reset_status TINYINT NOT NULL DEFAULT 1,
                notification_medium VARCHAR(50) NULL,
                token VARCHAR(36) NOT NULL,
                expires_on DATETIME NOT NULL,
                reset_on DATETIME NULL,
                created_on DATETIME NOT NULL,
                modified_on DATETIME NULL,
                created_by INT(10) UNSIGNED NULL,
                modified_by INT(10) UNSIGNED NULL,
                status TINYINT NOT NULL DEFAULT 1,

                PRIMARY KEY (id),
                UNIQUE KEY uq_password_reset_token (token),
                INDEX idx_password_reset_token_status_expiry (token, reset_status, status, expires_on),
                INDEX idx_password_reset_user_id (user_id),

                CONSTRAINT fk_password_reset_user_id
                    FOREIGN KEY (user_id)
                    REFERENCES users (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            DROP TABLE IF EXISTS password_reset_tokens;
        ");
    }
}
