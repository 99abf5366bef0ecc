/*
 * Replaces the MySQL stored procedure that scores the action-closure plant KPI for one
 * organisation, lookup and config. For each active site_kpis row, it counts the site's active
 * tasks and those in the organisation's 'Closed' status within a date window. It turns that ratio
 * into a rounded percentage, maps it to a 0 to 5 rating from the config's thresholds, and writes
 * both values back to the row. In Up the window runs from the start of the financial year (April
 * 1) to the row's end date. Down restores the version that starts the window at the row's own
 * start_date.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36
{
    /// <summary>
    /// This version number sorts below the one on UpdateActionClosureKpiLookupDescription, so
    /// FluentMigrator applies this procedure change first when both are pending.
    /// </summary>
    [Migration(260202142500)]
    public class UpdateActionTrackerClosureStoredProcedure : Migration
    {
        /// <summary>
        /// For each KPI row, the window starts on April 1 of the financial year that holds
        /// end_date. An end_date in February of year Y has month 2, which is below 4, so the window
        /// starts on April 1 of Y-1. An end_date in June gives April 1 of Y. The window ends at
        /// 23:59:59 on end_date's day, so tasks created at any time that day are counted. Both
        /// counts use the same window and the same organisation, site and active-task (status 1)
        /// filters.
        /// </summary>
        public override void Up()
        {
            // CREATE PROCEDURE fails if a procedure with this name already exists, so the old
            // definition is dropped first. Between the two statements no procedure with this name
            // exists.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_action_tracker_closure;");

            // The cursor walks every site_kpis row with status 1 that matches the organisation,
            // lookup and config ids passed in. The thresholds r0 to r5 come from the matching
            // active plant_kpi_master_config row. The closed status id comes from the
            // organisation's task_statuses row named 'Closed' and falls back to -1, so
            // closed_tasks then counts only tasks whose task_status is -1. If either SELECT INTO
            // finds no row, the NOT FOUND handler sets done to 1 and the variables keep their
            // defaults. For that reason done is reset to 0 before OPEN cur; otherwise the first
            // fetch would end the loop and no row would be updated.
            string sql = @"CREATE PROCEDURE sp_plantkpi_action_tracker_closure(
                    IN in_org_id INT,
                    IN in_plant_kpi_master_lookup_id INT,
                    IN in_plant_kpi_master_config_id INT,
                    IN in_category_id INT
                )
                BEGIN
                    -- Variable declarations
                    DECLARE done INT DEFAULT 0;
                    DECLARE temp_site_id INT;
                    DECLARE temp_id INT;
                    DECLARE temp_start_date DATETIME;
                    DECLARE temp_end_date DATETIME;

                    DECLARE fy_start_date DATETIME;

                    DECLARE total_tasks INT DEFAULT 0;
                    DECLARE closed_tasks INT DEFAULT 0;
                    DECLARE total_rating INT DEFAULT 0;

                    DECLARE r0 INT DEFAULT 0;
                    DECLARE r1 INT DEFAULT 0;
                    DECLARE r2 INT DEFAULT 0;
                    DECLARE r3 INT DEFAULT 0;
                    DECLARE r4 INT DEFAULT 0;
                    DECLARE r5 INT DEFAULT 0;

                    DECLARE closed_status_id INT DEFAULT NULL;
                    DECLARE pct_closed DOUBLE DEFAULT 0.0;
                    DECLARE pct_closed_int INT DEFAULT 0;

                    DECLARE cur CURSOR FOR
                        SELECT
                            id,
                            site_id,
                            start_date,
                            end_date
                        FROM site_kpis
                        WHERE organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;

                    DECLARE CONTINUE HANDLER
                        FOR NOT FOUND SET done = 1;

                    -- Get rating thresholds
                    SELECT
                        c.rating_0,
                        c.rating_1,
                        c.rating_2,
                        c.rating_3,
                        c.rating_4,
                        c.rating_5
                    INTO
                        r0,
                        r1,
                        r2,
                        r3,
                        r4,
                        r5
                    FROM plant_kpi_master_config c
                    WHERE c.id = in_plant_kpi_master_config_id
                      AND c.status = 1
                    LIMIT 1;

                    -- Get Closed status id
                    SELECT id
                    INTO closed_status_id
                    FROM task_statuses
                    WHERE name = 'Closed'
                      AND organisation_id = in_org_id
                    LIMIT 1;

                    IF closed_status_id IS NULL THEN
                        SET closed_status_id = -1;
                    END IF;

                    SET done = 0;

                    OPEN cur;

                    site_loop: LOOP
                        FETCH cur
                        INTO
                            temp_id,
                            temp_site_id,
                            temp_start_date,
                            temp_end_date;

                        IF done = 1 THEN
                            LEAVE site_loop;
                        END IF;

                        -- Compute Financial Year (YTD) start date from the KPI end date
                        IF MONTH(temp_end_date) < 4 THEN
                            SET fy_start_date =
                                STR_TO_DATE(
                                    CONCAT(YEAR(temp_end_date) - 1, '-04-01 00:00:00'),
                                    '%Y-%m-%d %H:%i:%s'
                                );
                        ELSE
                            SET fy_start_date =
                                STR_TO_DATE(
                                    CONCAT(YEAR(temp_end_date), '-04-01 00:00:00'),
                                    '%Y-%m-%d %H:%i:%s'
                                );
                        END IF;

                        -- Count total tasks (YTD)
                        SELECT IFNULL(COUNT(*), 0)
                        INTO total_tasks
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND t.site_id = temp_site_id
                          AND t.status = 1
                          AND t.created_on BETWEEN
                                fy_start_date
                                AND CONCAT(
                                    DATE(temp_end_date),
                                    ' 23:59:59'
                                );

                        -- Count closed tasks (YTD)
                        SELECT IFNULL(COUNT(*), 0)
                        INTO closed_tasks
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND t.site_id = temp_site_id
                          AND t.status = 1
                          AND t.task_status = closed_status_id
                          AND t.created_on BETWEEN
                                fy_start_date
                                AND CONCAT(
                                    DATE(temp_end_date),
                                    ' 23:59:59'
                                );

                        -- Calculate closure percentage
                        IF total_tasks = 0 THEN
                            SET pct_closed = 0;
                        ELSE
                            SET pct_closed =
                                (closed_tasks * 100.0) / total_tasks;
                        END IF;

                        SET pct_closed_int = ROUND(pct_closed);

                        -- Determine rating
                        SET total_rating = CASE
                            WHEN pct_closed_int >= r5 THEN 5
                            WHEN pct_closed_int >= r4 THEN 4
                            WHEN pct_closed_int >= r3 THEN 3
                            WHEN pct_closed_int >= r2 THEN 2
                            WHEN pct_closed_int >= r1 THEN 1
                            ELSE 0
                        END;

                        -- Update site_kpis record
                        UPDATE site_kpis
                        SET achieved_number = pct_closed_int,
                            achieved_rating = total_rating
                        WHERE id = temp_id
                          AND site_id = temp_site_id
                          AND organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;
                    END LOOP;

                    CLOSE cur;
                END;";

            // Each row's percentage is closed_tasks * 100.0 / total_tasks rounded to an integer,
            // or 0 when the window has no tasks: 7 closed out of 9 gives 77.78, stored as 78. The
            // rating is the first k, checked from 5 down, whose threshold r_k the percentage
            // reaches, and 0 if it is below r1. With r1 to r5 set to 50, 60, 70, 80 and 90, a
            // percentage of 78 rates 3. When no active config row exists, every threshold stays 0
            // and every row rates 5.
            Execute.Sql(sql);
        }

        /// <summary>
        /// Down drops and recreates the procedure with the same parameters, cursor, lookups,
        /// percentage and rating rules.
        /// </summary>
        public override void Down()
        {
            // Revert back to previous logic (non-YTD)
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_action_tracker_closure;");

            // Here each count is bounded from 00:00:00 on the row's start_date to 23:59:59 on its
            // end_date, so both dates fetched by the cursor shape the window.
            string oldSql = @"CREATE PROCEDURE sp_plantkpi_action_tracker_closure(
                    IN in_org_id INT,
                    IN in_plant_kpi_master_lookup_id INT,
                    IN in_plant_kpi_master_config_id INT,
                    IN in_category_id INT
                )
                BEGIN
                    -- Variable declarations
                    DECLARE done INT DEFAULT 0;
                    DECLARE temp_site_id INT;
                    DECLARE temp_id INT;
                    DECLARE temp_start_date DATETIME;
                    DECLARE temp_end_date DATETIME;

                    DECLARE total_tasks INT DEFAULT 0;
                    DECLARE closed_tasks INT DEFAULT 0;
                    DECLARE total_rating INT DEFAULT 0;

                    DECLARE r0 INT DEFAULT 0;
                    DECLARE r1 INT DEFAULT 0;
                    DECLARE r2 INT DEFAULT 0;
                    DECLARE r3 INT DEFAULT 0;
                    DECLARE r4 INT DEFAULT 0;
                    DECLARE r5 INT DEFAULT 0;

                    DECLARE closed_status_id INT DEFAULT NULL;
                    DECLARE pct_closed DOUBLE DEFAULT 0.0;
                    DECLARE pct_closed_int INT DEFAULT 0;

                    DECLARE cur CURSOR FOR
                        SELECT
                            id,
                            site_id,
                            start_date,
                            end_date
                        FROM site_kpis
                        WHERE organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;

                    DECLARE CONTINUE HANDLER
                        FOR NOT FOUND SET done = 1;

                    -- Get rating thresholds
                    SELECT
                        c.rating_0,
                        c.rating_1,
                        c.rating_2,
                        c.rating_3,
                        c.rating_4,
                        c.rating_5
                    INTO
                        r0,
                        r1,
                        r2,
                        r3,
                        r4,
                        r5
                    FROM plant_kpi_master_config c
                    WHERE c.id = in_plant_kpi_master_config_id
                      AND c.status = 1
                    LIMIT 1;

                    -- Get Closed status id
                    SELECT id
                    INTO closed_status_id
                    FROM task_statuses
                    WHERE name = 'Closed'
                      AND organisation_id = in_org_id
                    LIMIT 1;

                    IF closed_status_id IS NULL THEN
                        SET closed_status_id = -1;
                    END IF;

                    OPEN cur;

                    site_loop: LOOP
                        FETCH cur
                        INTO
                            temp_id,
                            temp_site_id,
                            temp_start_date,
                            temp_end_date;

                        IF done = 1 THEN
                            LEAVE site_loop;
                        END IF;

                        -- Count total tasks
                        SELECT IFNULL(COUNT(*), 0)
                        INTO total_tasks
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND t.site_id = temp_site_id
                          AND t.status = 1
                          AND t.created_on BETWEEN
                                CONCAT(
                                    DATE(temp_start_date),
                                    ' 00:00:00'
                                )
                                AND CONCAT(
                                    DATE(temp_end_date),
                                    ' 23:59:59'
                                );

                        -- Count closed tasks
                        SELECT IFNULL(COUNT(*), 0)
                        INTO closed_tasks
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND t.site_id = temp_site_id
                          AND t.status = 1
                          AND t.task_status = closed_status_id
                          AND t.created_on BETWEEN
                                CONCAT(
                                    DATE(temp_start_date),
                                    ' 00:00:00'
                                )
                                AND CONCAT(
                                    DATE(temp_end_date),
                                    ' 23:59:59'
                                );

                        -- Calculate closure percentage
                        IF total_tasks = 0 THEN
                            SET pct_closed = 0;
                        ELSE
                            SET pct_closed =
                                (closed_tasks * 100.0) / total_tasks;
                        END IF;

                        SET pct_closed_int = ROUND(pct_closed);

                        -- Determine rating
                        SET total_rating = CASE
                            WHEN pct_closed_int >= r5 THEN 5
                            WHEN pct_closed_int >= r4 THEN 4
                            WHEN pct_closed_int >= r3 THEN 3
                            WHEN pct_closed_int >= r2 THEN 2
                            WHEN pct_closed_int >= r1 THEN 1
                            ELSE 0
                        END;

                        -- Update site_kpis record
                        UPDATE site_kpis
                        SET achieved_number = pct_closed_int,
                            achieved_rating = total_rating
                        WHERE id = temp_id
                          AND site_id = temp_site_id
                          AND organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;
                    END LOOP;

                    CLOSE cur;
                END;";

            // Neither direction calls the procedure, so achieved_number and achieved_rating in
            // site_kpis keep the values they last received until the procedure is run again. The
            // UPDATE inside matches the fetched row by id plus the same filters, so each pass
            // changes only that row.
            Execute.Sql(oldSql);
        }
    }
}
