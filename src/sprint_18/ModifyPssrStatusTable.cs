/*
 * Reshapes the PSSR approval data in one raw MySQL batch. It drops the status column from
 * pssr_approvers and the status and comment columns from pssr_history, and makes
 * pssr_approvers.user_id nullable. It moves statuses named 'Approved' to position 4, deletes
 * 'Clarified' and 'Cancelled' statuses, and indexes statuses by organisation and position. Down
 * puts 'Approved' back at position 5, drops the index and re-adds the columns as empty nullable
 * columns.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_18;

[Migration(250724141002)]
public class ModifyPssrStatusTable: Migration
{
    public override void Up()
    {
        // Safe-update mode is turned off around the batch so that the UPDATE and DELETE filtered
        // on past_tense_name are not refused, since that mode requires a key in the WHERE clause;
        // the last statement switches it back on.
        Execute.Sql(@"
                            SET SQL_SAFE_UPDATES = 0;

                            ALTER TABLE pssr_approvers
                            DROP COLUMN pssr_status_id,
                            MODIFY COLUMN user_id INT UNSIGNED NULL;

                            ALTER TABLE pssr_history
                            DROP COLUMN status_id,
                            DROP COLUMN pssr_update_comment;

                            UPDATE pssr_organisation_statuses
                            SET position = 4
                            WHERE past_tense_name = 'Approved';

                            DELETE FROM pssr_organisation_statuses
                            WHERE past_tense_name IN ('Clarified', 'Cancelled');

                            CREATE INDEX idx_org_status_position_pssr
                            ON pssr_organisation_statuses (organisation_id, position);

                            SET SQL_SAFE_UPDATES = 1;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
                        SET SQL_SAFE_UPDATES = 0;

                        UPDATE pssr_organisation_statuses
                        SET position = 5
                        WHERE past_tense_name = 'Approved';

                        DROP INDEX idx_org_status_position_pssr
                        ON pssr_organisation_statuses;

                        ALTER TABLE pssr_approvers
                        ADD COLUMN pssr_status_id INT UNSIGNED NULL;

                        ALTER TABLE pssr_history
                        ADD COLUMN status_id INT UNSIGNED NULL,
                        ADD COLUMN pssr_update_comment VARCHAR(255);

                        SET SQL_SAFE_UPDATES = 1;
        ");
    }
}
