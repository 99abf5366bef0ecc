/*
 * Removes older duplicate user_kpi_rating rows, then swaps the sp_employeekpi_rating procedure for
 * one that updates existing rating rows or inserts a new one. Both bodies average achieved_rating
 * per user and KPI master for one organisation and cap the result at 5. Down puts back the
 * previous body, which relies on INSERT ... ON DUPLICATE KEY UPDATE, but does not bring back the
 * deleted rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251022123515)]
    public class HandleDuplicateEmployeeKpiStoredProcedures : Migration
    {
        public override void Up()
        {
            // MySQL safe-updates mode rejects a DELETE like this one, whose WHERE does not use a
            // key. It is switched off only around the delete and switched back on afterwards.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // A row is deleted when another row for the same user_id and user_kpi_master_id has a
            // later created_on; organisation_id is not part of the grouping. For example, rows
            // created at T1, T2 and T3 leave only T3. Rows that share the latest created_on are
            // all kept.
            Execute.Sql(@"
                DELETE ukr
                FROM user_kpi_rating ukr
                JOIN (
                    SELECT 
                        user_id,
                        user_kpi_master_id,
                        MAX(created_on) AS latest_created_on
                    FROM user_kpi_rating
                    GROUP BY user_id, user_kpi_master_id
                ) keep
                ON ukr.user_id = keep.user_id
                AND ukr.user_kpi_master_id = keep.user_kpi_master_id
                AND ukr.created_on < keep.latest_created_on;");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");

            // The procedure is dropped first because CREATE PROCEDURE fails when the name already
            // exists.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");

            // The cursor averages active user_kpis under active configs and masters of in_org_id,
            // rounds to two places and caps at 5; for example, 4, 5 and 6.5 average 5.17 and are
            // stored as 5. For each pair, every matching rating row is updated if one exists,
            // otherwise one row is inserted, with audit user 1. The NOT FOUND handler sets done,
            // which ends the loop after the last fetch.
            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_rating`(
    IN in_org_id INT
)
BEGIN
    DECLARE done INT DEFAULT 0;
    DECLARE temp_user_id INT;
    DECLARE temp_kpi_master_id INT;
    DECLARE temp_avg_rating DECIMAL(5,2);

    DECLARE cur_ratings CURSOR FOR
        SELECT
            uk.user_id AS user_id,
            ukm.id AS user_kpi_master_id,
            LEAST(ROUND(AVG(uk.achieved_rating), 2), 5) AS avg_rating
        FROM user_kpi_master AS ukm
        JOIN user_kpi_master_config AS ukmc
          ON ukmc.user_kpi_master_id = ukm.id
         AND ukmc.organisation_id = ukm.organisation_id
         AND ukmc.status = 1
        JOIN user_kpis AS uk
          ON uk.user_kpi_master_config_id = ukmc.id
         AND uk.status = 1
        WHERE ukm.organisation_id = in_org_id
          AND ukm.status = 1
        GROUP BY uk.user_id, ukm.id;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
    
    OPEN cur_ratings;

    read_loop: LOOP
        FETCH cur_ratings INTO temp_user_id, temp_kpi_master_id, temp_avg_rating;
        IF done = 1 THEN
            LEAVE read_loop;
        END IF;

        IF EXISTS (
            SELECT 1 FROM user_kpi_rating 
            WHERE organisation_id = in_org_id
              AND user_id = temp_user_id
              AND user_kpi_master_id = temp_kpi_master_id
        ) THEN
            UPDATE user_kpi_rating
            SET rating = temp_avg_rating,
                modified_on = NOW(),
                modified_by = 1,
                status = 1
            WHERE organisation_id = in_org_id
              AND user_id = temp_user_id
              AND user_kpi_master_id = temp_kpi_master_id;
        ELSE
            INSERT INTO user_kpi_rating
                (
                  organisation_id,
                  user_id,
                  user_kpi_master_id,
                  rating,
                  created_on,
                  modified_on,
                  created_by,
                  modified_by,
                  status
                )
            VALUES
                (
                  in_org_id,
                  temp_user_id,
                  temp_kpi_master_id,
                  temp_avg_rating,
                  NOW(),
                  NOW(),
                  1,
                  1,
                  1
                );
        END IF;
    END LOOP;

    CLOSE cur_ratings;
END");
        }

        public override void Down()
        {
            // The restored body also counts user_kpis whose status is not 1, and it updates
            // instead of inserting only when a unique key on user_kpi_rating matches.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");

            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_rating`(
    IN in_org_id INT
)
BEGIN
    DECLARE done INT DEFAULT 0;
    DECLARE temp_user_id INT;
    DECLARE temp_kpi_master_id INT;
    DECLARE temp_avg_rating DECIMAL(5,2);

    DECLARE cur_ratings CURSOR FOR
        SELECT
            uk.user_id AS user_id,
            ukm.id AS user_kpi_master_id,
			LEAST(ROUND(AVG(uk.achieved_rating), 2), 5) AS avg_rating
        FROM user_kpi_master AS ukm
        JOIN user_kpi_master_config AS ukmc
          ON ukmc.user_kpi_master_id = ukm.id
         AND ukmc.organisation_id = ukm.organisation_id
         AND ukmc.status = 1
        JOIN user_kpis AS uk
          ON uk.user_kpi_master_config_id = ukmc.id
        WHERE ukm.organisation_id = in_org_id
          AND ukm.status = 1
        GROUP BY uk.user_id, ukm.id;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
    
    OPEN cur_ratings;

    read_loop: LOOP
        FETCH cur_ratings INTO temp_user_id, temp_kpi_master_id, temp_avg_rating;
        IF done = 1 THEN
            LEAVE read_loop;
        END IF;

        INSERT INTO user_kpi_rating
            (
              organisation_id,
              user_id,
              user_kpi_master_id,
              rating,
              created_on,
              modified_on,
              created_by,
              modified_by,
              status
            )
        VALUES
            (
              in_org_id,
              temp_user_id,
              temp_kpi_master_id,
              temp_avg_rating,
              NOW(),
              NOW(),
              1,
              1,
              1
            )
        ON DUPLICATE KEY UPDATE
            rating = VALUES(rating),
            modified_on = NOW(),
            modified_by = 1,
            status = 1;
    END LOOP;

    CLOSE cur_ratings;
END");
        }
    }
}
