/*
 * Gives every organisation whose status is 1 an 'Extension Requested' task status, with rank 1,
 * not closable, created by user 1.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251014102600)]
    public class InsertTaskExtensionRequestedStatusForAllOrgs : Migration
    {
        public override void Up()
        {
            // INSERT ... SELECT writes one row per organisation matching at run time.
            // Organisations with another status, and organisations added later, get no row from
            // this migration.
            Execute.Sql(@"
                INSERT INTO `task_statuses` (
                    `organisation_id`,
                    `name`,
                    `rank`,
                    `status_description`,
                    `created_by`,
                    `status`,
                    `closable_status`,
                    `past_tense_name`
                )
                SELECT
                    o.id AS organisation_id,
                    'Extension Requested' AS name,
                    1 AS `rank`,
                    'Task extension has been requested' AS status_description,
                    1 AS created_by,
                    1 AS `status`,
                    0 AS closable_status,
                    'Extension Requested' AS past_tense_name
                FROM `organisations` o
                WHERE o.status = 1;
            ");
        }

        public override void Down()
        {
            // The delete does not filter by organisation, so it removes matching statuses from
            // every organisation, including rows this migration did not insert.
            Execute.Sql(@"
                DELETE FROM `task_statuses`
                WHERE `name` = 'Extension Requested'
                  AND `past_tense_name` = 'Extension Requested';
            ");
        }
    }
}
