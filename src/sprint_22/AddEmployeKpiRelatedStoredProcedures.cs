/*
 * Installs five MySQL stored procedures that compute KPI achievement, and removes them again on
 * rollback. Three employee procedures (incidents, courses and tasks) each use a cursor to walk the
 * active user_kpis rows for one organisation, lookup and config. For each row they measure
 * activity within that row's start and end dates, then write achieved_number and a rating of
 * achieved divided by expected, times 5. sp_employeekpi_rating averages whatever achieved_rating
 * values the user_kpis rows hold at call time into user_kpi_rating, so its output only reflects
 * the others' latest results if it runs after them. sp_plantkpi_tasks_tickets_duedate does the
 * same per site_kpis row, but rates against thresholds held in plant_kpi_master_config.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number, not in file order.
    /// </summary>
    [Migration(250828194215)]
    public class AddEmployeKpiRelatedStoredProcedures: Migration
    {
        public override void Up()
        {
            // MySQL's CREATE PROCEDURE fails if the name already exists, so every procedure is
            // dropped first and Up can run over a database that already has copies.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_tickets_duedate;");

            // Incident procedure: for each active user_kpis row it counts the user's active
            // incidents created within the row's dates. BETWEEN includes both end points, and a
            // category of NULL or 0 counts every division. MySQL's / returns a decimal, so 3
            // incidents against an expected 4 gives 0.75 * 5 = 3.75. A count above the target
            // gives more than 5, for example 8 of 4 gives 10. An expected value of NULL or 0
            // yields 0 rather than dividing. The NOT FOUND handler sets done when FETCH runs out,
            // and the check placed right after FETCH leaves the loop before stale values are
            // written.
            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_incidents`(
    IN in_org_id INT,
    IN in_user_kpi_master_lookup_id INT,
    IN in_category_id INT,
    IN in_user_kpi_master_config_id INT
)
BEGIN
    -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_id INT;
    DECLARE temp_user_id INT;    
    DECLARE temp_expected_numbers INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_incidents INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, user_id, expected_numbers, start_date, end_date
        FROM user_kpis
        WHERE organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id 
          AND user_kpi_master_config_id = in_user_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

    OPEN cur;

    user_loop: LOOP
        FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE user_loop;
        END IF;

        -- Nullify total_incidents to prevent reuse
        SET total_incidents = 0;

        -- Calculate total incidents for this user and their KPI date range
        SELECT COUNT(*) INTO total_incidents
        FROM incidents
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND (in_category_id IS NULL OR in_category_id = 0 OR division_id = in_category_id)
          AND incident_created_on BETWEEN temp_start_date AND temp_end_date
          AND status = 1;

        -- Update the achieved_number in user_kpis
        UPDATE user_kpis
        SET achieved_number = total_incidents,
			achieved_rating = CASE 
                     WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 
                     THEN 0 
                     ELSE (total_incidents / temp_expected_numbers) * 5 
                  END
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND user_kpi_master_config_id = in_user_kpi_master_config_id
          AND id = temp_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END");

            // Course procedure: it totals the duration in hours of the courses the user joined,
            // matching on a course batch whose start_date falls in the KPI range. A course of 1
            // week, 2 days and 3 hours counts as 168 + 48 + 3 = 219 hours. IFNULL turns the NULL
            // SUM from no matching batches into 0, so the user's row is still reset to 0. The
            // participant, batch and course rows must all have status 1, and the participant's
            // batch_status must equal 1. The rating follows the same achieved / expected * 5 rule,
            // with 0 when the expected value is NULL or 0.
            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_courses`(
    IN in_org_id INT,
    IN in_user_kpi_master_lookup_id INT,
    IN in_category_id INT,
    IN in_user_kpi_master_config_id INT
)
BEGIN
    DECLARE done INT DEFAULT FALSE;
    DECLARE temp_id INT;
    DECLARE temp_user_id INT;
    DECLARE temp_expected_numbers INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_hours INT;

    -- Cursor for relevant user_kpis
    DECLARE cur CURSOR FOR
        SELECT id, user_id, expected_numbers, start_date, end_date
        FROM user_kpis
        WHERE organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND user_kpi_master_config_id = in_user_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

    OPEN cur;

    user_loop: LOOP
        FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE user_loop;
        END IF;

        -- Sum the course hours as per your requirements
        SELECT 
            IFNULL(SUM(c.course_weeks * 7 * 24 + c.course_days * 24 + c.course_hrs), 0) INTO total_hours
        FROM 
            batch_participants AS bp
        JOIN course_batches AS cb ON cb.id = bp.batch_id
        JOIN courses AS c ON c.id = cb.course_id
        WHERE 
            c.organisation_id = in_org_id
            AND bp.user_id = temp_user_id
            AND bp.batch_status = 1
            AND c.status = 1
            AND cb.status = 1
            AND bp.status = 1
            AND cb.start_date BETWEEN temp_start_date AND temp_end_date;

        -- Update achieved_number in user_kpis for this user
        UPDATE user_kpis
        SET 
        achieved_number = total_hours,
        achieved_rating = CASE 
                     WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 
                     THEN 0 
                     ELSE (total_hours / temp_expected_numbers) * 5 
                  END
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND user_kpi_master_config_id = in_user_kpi_master_config_id
          AND id = temp_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END");

            // Task procedure: each pass looks up the organisation's status named 'Closed'. If no
            // such status exists, the id is NULL and the comparison matches no task, so
            // closed_tasks is 0. Tasks count through task_assignees when created in the KPI range,
            // with the same category rule as incidents. When the lookup's unit is 'Percentage',
            // the value is the rounded share of closed tasks among all assigned tasks: 3 of 8
            // gives 37.5, which rounds to 38. With no tasks the value is 0. With any other unit it
            // is the raw closed count. The rating then divides this integer value by expected, so
            // 38 against 50 gives 3.8.
            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_tasks`(
    IN in_org_id INT,
    IN in_user_kpi_master_lookup_id INT,
    IN in_category_id INT,
    IN in_user_kpi_master_config_id INT
)
BEGIN
    DECLARE done INT DEFAULT FALSE;
    DECLARE temp_id INT;
    DECLARE temp_user_id INT;    
    DECLARE temp_expected_numbers INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE closed_tasks INT;
    DECLARE total_tasks INT;
    DECLARE closed_status_id INT;
    DECLARE achieved_value INT;
    DECLARE unit_val VARCHAR(32);
    
    -- Cursor to select each relevant user and their date range
    DECLARE cur CURSOR FOR
        SELECT id, user_id, expected_numbers, start_date, end_date
        FROM user_kpis
        WHERE organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND user_kpi_master_config_id = in_user_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

    OPEN cur;

    user_loop: LOOP
        FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE user_loop;
        END IF;
        
    -- Get the 'Closed' status id from the task_statuses table
    SET closed_status_id = (SELECT id FROM task_statuses WHERE name = 'Closed' AND organisation_id = in_org_id LIMIT 1);
    
        -- Only count tasks with status 'Closed'
        SELECT IFNULL(COUNT(*), 0) INTO closed_tasks
        FROM tasks AS t
        JOIN task_assignees AS ta ON ta.task_id = t.id
        WHERE t.organisation_id = in_org_id
          AND (in_category_id IS NULL OR in_category_id = 0 OR t.category_id = in_category_id)
          AND ta.user_id = temp_user_id
          AND t.status = 1
          AND ta.status = 1
          AND t.task_status = closed_status_id
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;
          
          -- Get unit from user_kpi_master_lookup
        SELECT unit INTO unit_val
        FROM user_kpi_master_lookup
        WHERE id = in_user_kpi_master_lookup_id
        LIMIT 1;

         IF unit_val = 'Percentage' THEN
			-- Count all assigned tasks for this user
			SELECT IFNULL(COUNT(*),0) INTO total_tasks
			FROM tasks t
			JOIN task_assignees ta ON ta.task_id = t.id
			WHERE t.organisation_id = in_org_id
				AND (in_category_id IS NULL OR in_category_id = 0 OR t.category_id = in_category_id)
				AND ta.user_id = temp_user_id
				AND t.status = 1
				AND ta.status = 1
				AND t.created_on BETWEEN temp_start_date AND temp_end_date;
			
			IF total_tasks > 0 THEN
				SET achieved_value = ROUND((closed_tasks / total_tasks) * 100);
			ELSE
				SET achieved_value = 0;
		END IF;
ELSE
    -- Just number of closed tasks, already an integer
    SET achieved_value = closed_tasks;
END IF;

        -- Update achieved_number for this user
        UPDATE user_kpis
        SET achieved_number = achieved_value,
			achieved_rating = CASE 
                     WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 
                     THEN 0 
                     ELSE (achieved_value / temp_expected_numbers) * 5 
                  END
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND user_kpi_master_config_id = in_user_kpi_master_config_id
          AND id = temp_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END");

            // Rating procedure: it groups the active user_kpis by user and by KPI master, reaching
            // them through active config rows in the same organisation. It rounds the average
            // achieved_rating to two places, so 3.75 and 5 give 4.38. Each group is inserted into
            // user_kpi_rating. When the insert hits an existing primary or unique key, MySQL's ON
            // DUPLICATE KEY UPDATE overwrites that row's rating, modified_on and status instead of
            // adding a row. created_by and modified_by are always written as 1. The DECIMAL(5,2)
            // variable holds values up to 999.99.
            Execute.Sql(
               @"CREATE PROCEDURE `sp_employeekpi_rating`(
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
            ROUND(AVG(uk.achieved_rating), 2) AS avg_rating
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


            // Plant procedure: per active site_kpis row it counts distinct tasks at that site that
            // are linked through entity_tasks with module id 12 to active incidents. An incident
            // qualifies when its status is 'Closed' and at least one incident_status_users row was
            // created on or before its due_date. DISTINCT keeps a task with several such status
            // rows from counting more than once. For 'Percentage' the denominator counts the
            // linked tasks without the closed or due-date conditions. The rating is the number of
            // thresholds reached: with rating_1 to rating_5 set to 20, 40, 60, 80 and 100, a value
            // of 65 gives 3, and 100 or more gives 5.
            Execute.Sql(
               @"CREATE PROCEDURE `sp_plantkpi_tasks_tickets_duedate`(
   IN in_org_id INT,
   IN in_plant_kpi_master_lookup_id INT,
   IN in_plant_kpi_master_config_id INT,
   IN in_category_id INT
)
BEGIN
    -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_site_id INT;
    DECLARE temp_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_tasks INT DEFAULT 0;     
    DECLARE total_rating INT DEFAULT 0;
    DECLARE closed_tasks INT DEFAULT 0;
    DECLARE achieved_value INT DEFAULT 0;
    DECLARE unit_val VARCHAR(50);
    
    -- Cursor to select each relevant site and their date range
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done = 1 THEN
            LEAVE site_loop;
        END IF;
        
        -- Only count tasks of Safety Alerts with Safety Alert status 'Closed'
        SELECT COUNT(DISTINCT t.id) INTO closed_tasks
        FROM tasks AS t
        JOIN entity_tasks AS et ON et.task_id =  t.id AND et.acm_module_id = 12 AND et.status = 1
        JOIN incidents AS i ON i.id = et.entity_id AND i.status = 1
        JOIN incident_status_users AS isu ON isu.incident_id = i.id
        WHERE t.organisation_id = in_org_id
          AND t.site_id = temp_site_id
          AND t.status = 1
          AND i.incident_status = 'Closed'
          AND isu.created_at <= i.due_date
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;
          
          -- Get unit from plant_kpi_master_lookup
        SELECT unit INTO unit_val
        FROM plant_kpi_master_lookup
        WHERE id = in_plant_kpi_master_lookup_id
        LIMIT 1;

         IF unit_val = 'Percentage' THEN
			SELECT COUNT(DISTINCT t.id) INTO total_tasks
			FROM tasks AS t
			JOIN entity_tasks AS et ON et.task_id =  t.id AND et.acm_module_id = 12 AND et.status = 1
			JOIN incidents AS i ON i.id = et.entity_id AND i.status = 1
			WHERE t.organisation_id = in_org_id
				AND t.site_id = temp_site_id
				AND t.status = 1
				AND t.created_on BETWEEN temp_start_date AND temp_end_date;
			
			IF total_tasks > 0 THEN
				SET achieved_value = ROUND((closed_tasks / total_tasks) * 100);
			ELSE
				SET achieved_value = 0;
		END IF;
ELSE
    -- Just number of closed tasks, already an integer
    SET achieved_value = closed_tasks;
END IF;
	
    -- Determine incident_rating based on threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN achieved_value < rating_1 THEN 0
                WHEN achieved_value < rating_2 THEN 1
                WHEN achieved_value < rating_3 THEN 2
                WHEN achieved_value < rating_4 THEN 3
                WHEN achieved_value < rating_5 THEN 4
                ELSE 5
            END
        INTO total_rating
        FROM plant_kpi_master_config
        WHERE id = in_plant_kpi_master_config_id
          AND status = 1
        LIMIT 1;

        -- Update the achieved_number and achieved_rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = achieved_value,
            achieved_rating = total_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND id = temp_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");
        }

        /// <summary>
        /// Rollback drops all five procedures. IF EXISTS lets it run even where Up created only
        /// some of them.
        /// </summary>
        public override void Down()
        {
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_tickets_duedate;");
         }
    }
}
