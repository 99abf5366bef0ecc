/*
 * Defines, as MySQL stored procedures, the routines that fill in achieved numbers and ratings for
 * employee and plant KPIs. Up only creates them and never calls them, and Down drops them. Except
 * for sp_employeekpi_rating, each routine uses a cursor to walk the active user_kpis or site_kpis
 * rows for one organisation, lookup and config. For each row it counts source records inside the
 * row's start_date..end_date and writes achieved_number and achieved_rating back to that row by
 * its id. Employee ratings scale achieved against expected_numbers up to 5, while plant ratings
 * come from values in plant_kpi_master_config. sp_employeekpi_rating averages the stored employee
 * ratings, so it belongs after the per-KPI routines, and in every routine the single NOT FOUND
 * handler fires both at the cursor's end and on any SELECT INTO that finds no row.
 */
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// sprint-22 Story-6997-SP-2: Adding new stored procedures related to kpi features
    /// </summary>    
    [Migration(250912153515)]
    public class AddKpiRelatedStoredProcedures : Migration
    {
        /// <summary>
        /// Up migration: affects data  structure
        /// Adds sps
        /// </summary>
        public override void Up()
        {
            // Each routine is dropped before it is created, because CREATE PROCEDURE fails when a
            // routine of that name already exists. IF EXISTS keeps these drops from failing on a
            // database that has none, so Up runs on either kind of database. The seventeen names
            // here match the seventeen CREATE statements below and the drops in Down, so a routine
            // added or renamed must change in all three places.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incidents;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_reported_users_count;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_tickets_duedate;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_audit_duedate;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_closure;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fac;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fir_released;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_other;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_lost_time;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_hospital_treatment;");
            // For every active user_kpis row of the organisation, lookup and config, counts the
            // row user's active incidents whose incident_created_on lies in start_date..end_date.
            // BETWEEN includes both ends, so an end_date at 00:00 leaves out the rest of that day.
            // A NULL or 0 in_category_id counts every division; any other value must equal
            // division_id. The rating is count / expected * 5, capped at 5: 3 against 4 gives
            // 3.75, 6 against 4 gives 5, and a NULL or 0 expected gives 0. COUNT always returns a
            // row, so only the cursor's end sets done.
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
                     ELSE LEAST((total_incidents / temp_expected_numbers) * 5,5)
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

            // Sums, for each active user_kpis row, the length of every course the user joined
            // through an active COMPLETED batch that started inside the row's range, as weeks *
            // 168 + days * 24 + hours. For example, 1 week, 2 days and 3 hours gives 219. A course
            // with any of those three fields NULL yields NULL for that row and SUM skips it, and
            // IFNULL turns an empty sum into 0. Only the batch start_date is tested against the
            // range, and in_category_id is accepted but not read. Rating works as in the incidents
            // routine, so 219 hours against an expected 300 gives 3.65.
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
            AND cb.batch_status IN ('COMPLETED')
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
                     ELSE LEAST((total_hours / temp_expected_numbers) * 5,5) 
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

            // Rolls every user's per-config achieved_rating up into one row per user and KPI
            // master in user_kpi_rating. Only active masters, configs and user_kpis rows are
            // joined. The average is rounded to 2 places
            // and capped at 5, so it fits DECIMAL(5,2). For example, ratings 5, 3.75 and 2 average
            // to 3.58. Whether a rerun updates a row or adds a new one depends on a unique key on
            // user_kpi_rating: ON DUPLICATE KEY UPDATE only takes effect when an insert collides
            // with one. created_by and modified_by are always written as 1. Run this after the
            // per-KPI routines, because it reads the ratings they store.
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

            // Counts the user's assigned tasks in the 'Closed' status that were created inside the
            // KPI range. For a lookup with the 'Percentage' unit, it turns that into a share of
            // all the user's tasks from the same range. For example, 3 closed out of 8 gives
            // ROUND(37.5) = 38, and 38 against an expected 50 rates 3.8. The 'Closed' id is read
            // once before the cursor opens. If the organisation has no such status, that SELECT
            // INTO finds no row and the NOT FOUND handler sets done, which is cleared again before
            // the cursor opens, so every row is still updated. A user with no tasks gets 0 rather
            // than a division by zero. The unit is read again for every row, although it depends
            // only on the lookup id.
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

    -- Get the 'Closed' status id only once
SELECT id INTO closed_status_id 
FROM task_statuses 
WHERE name = 'Closed' AND organisation_id = in_org_id 
LIMIT 1;

SET done = FALSE;

OPEN cur;

user_loop: LOOP
    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;
    IF done THEN
        LEAVE user_loop;
    END IF;

    -- Count closed tasks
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

    -- Get unit
    SELECT unit INTO unit_val
    FROM user_kpi_master_lookup
    WHERE id = in_user_kpi_master_lookup_id
    LIMIT 1;

    IF unit_val = 'Percentage' THEN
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
            SET achieved_value = ROUND((closed_tasks * 100.0) / total_tasks);
        ELSE
            SET achieved_value = 0;
        END IF;
    ELSE
        SET achieved_value = closed_tasks;
    END IF;

    UPDATE user_kpis
    SET achieved_number = achieved_value,
        achieved_rating = CASE 
             WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 
             THEN 0 
             ELSE LEAST((achieved_value / temp_expected_numbers) * 5, 5) 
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

            // Counts incident-management incidents the user created in the KPI range whose checks
            // text matches a "Category of Incident" entry with a value starting with 1, 2 or 3.
            // The match is a REGEXP over the stored text, not a JSON lookup. The "Check" key must
            // come before "Value" within the same brace pair, and only the first character of the
            // value is tested. As in the other employee KPIs, the rating is capped at 5, so 6
            // against an expected 2 stores 5. An incident with several matching check rows is
            // counted once per matching row.
            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_incidents_category123`(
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
        
        -- Count incidents created by this user with Category of Incident = 1,2,3
       SELECT COUNT(*) INTO total_incidents
		FROM incident_management_incidents i
		JOIN incident_management_incident_checks c 
			ON i.id = c.incident_management_incident_id
		WHERE i.created_by = temp_user_id
		AND i.organisation_id = in_org_id
		AND i.created_on BETWEEN temp_start_date AND temp_end_date
		AND i.status = 1 AND c.status = 1
		AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Category of Incident""[^}]*""Value""[[:space:]]*:[[:space:]]*(1|2|3)';
        
-- Update the achieved_number in user_kpis
        UPDATE user_kpis
        SET achieved_number = total_incidents,
			achieved_rating = CASE 
                     WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 
                     THEN 0 
                     ELSE LEAST((total_incidents / temp_expected_numbers) * 5, 5) 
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

            // Same as the 1/2/3 variant, but the check value must start with 4 or 5. The rating is
            // again capped at 5, so 3 against an expected 2 stores 5. The comment inside the body
            // repeats the 1,2,3 wording; the REGEXP is what decides which values count.
            Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_incidents_category45`(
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
        
        -- Count incidents created by this user with Category of Incident = 1,2,3
       SELECT COUNT(*) INTO total_incidents
		FROM incident_management_incidents i
		JOIN incident_management_incident_checks c 
			ON i.id = c.incident_management_incident_id
		WHERE i.created_by = temp_user_id
		AND i.organisation_id = in_org_id
		AND i.created_on BETWEEN temp_start_date AND temp_end_date
		AND i.status = 1 AND c.status = 1
		AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Category of Incident""[^}]*""Value""[[:space:]]*:[[:space:]]*(4|5)';
        
-- Update the achieved_number in user_kpis
        UPDATE user_kpis
        SET achieved_number = total_incidents,
			achieved_rating = CASE 
                     WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 
                     THEN 0 
                     ELSE LEAST((total_incidents / temp_expected_numbers) * 5, 5) 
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

            // Takes the lookup id second and the config id third, unlike the employee routines, so
            // positional callers must match this order. For each site row it counts active
            // incidents whose location_id is the site and whose incident_created_on lies in the
            // range. Only a NULL in_category_id means every division; 0 is compared with
            // division_id like any other value. The first of rating_1..rating_5 that the count is
            // below decides the rating, so with 2, 4, 6, 8, 10 a count of 5 rates 2, and a NULL
            // threshold never matches. A missing config writes NULL and ends the loop after that
            // site.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incidents`(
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
    DECLARE total_incidents INT;
    DECLARE incident_rating INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;

        SET total_incidents = 0;
        SET incident_rating = NULL;

        -- Calculate total incidents for the current site and date range
        SELECT COUNT(*) INTO total_incidents
        FROM incidents
        WHERE location_id = temp_site_id
          AND organisation_id = in_org_id
          AND (in_category_id IS NULL OR division_id = in_category_id)
          AND incident_created_on BETWEEN temp_start_date AND temp_end_date
          AND status = 1;

        -- Evaluate incident_rating based on the threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN total_incidents < rating_1 THEN 0
                WHEN total_incidents < rating_2 THEN 1
                WHEN total_incidents < rating_3 THEN 2
                WHEN total_incidents < rating_4 THEN 3
                WHEN total_incidents < rating_5 THEN 4
                ELSE 5
            END
        INTO incident_rating
        FROM plant_kpi_master_config
        WHERE id = in_plant_kpi_master_config_id and status = 1 
        LIMIT 1;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND id = temp_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");

            // Counts the active tasks at the site created in the row's range, filtering by
            // category only when in_category_id is not NULL. The config is read once before OPEN.
            // If it has no active row, the handler sets done before the loop, the first FETCH is
            // followed by LEAVE, and no site is updated. With the 'Binary' unit, a count at or
            // above rating_0 rates 0, and anything lower, or a NULL rating_0, rates 5. Otherwise
            // the rating is CEIL(count * 5 / rating_5) capped at 5, so 7 tasks against rating_5 =
            // 10 gives CEIL(3.5) = 4; zero tasks, or a NULL or 0 rating_5, rates 0.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_tasks`(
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
    
    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;
    
    -- Cursor to select each relevant site and their date range
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
   
			-- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c 
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;
    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done = 1 THEN
            LEAVE site_loop;
        END IF;

        -- Calculate total_tasks
        SELECT IFNULL(COUNT(*), 0) INTO total_tasks
        FROM tasks AS t
        WHERE t.organisation_id = in_org_id
          AND (in_category_id IS NULL OR t.category_id = in_category_id)
          AND t.site_id = temp_site_id
          AND t.status = 1
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;

        IF unit_val = 'Binary' THEN
		SET total_rating = CASE 
			WHEN total_tasks >= rating0 THEN 0 
			ELSE 5 
		END;
		ELSE
		-- Normalized threshold rating
		SET total_rating = CASE
			WHEN total_tasks = 0 THEN 0
			WHEN r5 IS NULL OR r5 = 0 THEN 0
			ELSE LEAST(5, CEIL(total_tasks * 5.0 / r5))
		END;
		END IF;

        -- Update the achieved_number and achieved_rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_tasks,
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

            // Takes the config id second and the lookup id third, the reverse of the other plant
            // routines, so positional callers must swap them. For each site row it counts distinct
            // user_id values among active incidents at the site in the range. A NULL user_id is
            // not counted, and one user who reports ten incidents counts once. The category filter
            // applies only when in_category_id is not NULL. Rating uses the rating_1..rating_5
            // steps, so with 2, 4, 6, 8, 10 three users rate 1. users_rating is reset to NULL for
            // each site, so a missing config writes NULL and ends the loop after that site.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_reported_users_count`(
    IN in_org_id INT,
   IN in_plant_kpi_master_config_id INT,
   IN in_plant_kpi_master_lookup_id INT,
   IN in_category_id INT
)
BEGIN
   -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_site_id INT;
    DECLARE temp_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE unique_user_count INT DEFAULT 0;     
    DECLARE users_rating INT DEFAULT 0;

    -- Cursor for relevant user_kpis
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

    OPEN cur; 

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done = 1 THEN
            LEAVE site_loop;
        END IF;

        SET unique_user_count = 0;
        SET users_rating = NULL;
        
        -- Calculate total incidents for the current site and date range
        SELECT COUNT(DISTINCT user_id) INTO unique_user_count
		FROM incidents
		WHERE location_id = temp_site_id
		AND organisation_id = in_org_id
		AND (in_category_id IS NULL OR division_id = in_category_id)
		AND incident_created_on BETWEEN temp_start_date AND temp_end_date
		AND status = 1;

        -- Evaluate incident_rating based on the threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN unique_user_count < rating_1 THEN 0
                WHEN unique_user_count < rating_2 THEN 1
                WHEN unique_user_count < rating_3 THEN 2
                WHEN unique_user_count < rating_4 THEN 3
                WHEN unique_user_count < rating_5 THEN 4
                ELSE 5
            END
        INTO users_rating
        FROM plant_kpi_master_config
        WHERE id = in_plant_kpi_master_config_id and status = 1 
        LIMIT 1;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = unique_user_count,
            achieved_rating = users_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND id = temp_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END");

            // Counts distinct tasks at the site created in the range that are linked to an active
            // incident through an active entity_tasks row with acm_module_id 12. The
            // incident_status must be 'Closed', and at least one incident_status_users row must be
            // created at or before the incident's due_date. A task counts once, however many such
            // rows exist. The 'Percentage' base drops the closed and due-date conditions, so 3 of
            // 8 gives ROUND(37.5) = 38. The value is then rated on the rating_1..rating_5 steps.
            // in_category_id is accepted but not read, and a missing lookup or config row ends the
            // loop after the current site.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_tasks_tickets_duedate`(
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

            // Audit tasks are those in the organisation's active 'Audit Management' task category.
            // That id is read once, before the cursor opens. If the category is missing, the NOT
            // FOUND handler sets done and no site is processed. A task counts as closed on time
            // when it is in the 'Closed' status and has a task_status_users row created on or
            // before its due_date. Each such task counts once, however many qualifying status rows
            // it has. The 'Percentage' base is every active audit task at the site in the
            // range. For example, 9 of 12 gives 75. A missing 'Closed' status or config row inside
            // the loop ends it after the current site, through the same handler. in_category_id is
            // accepted but not read.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_tasks_audit_duedate`(
   IN in_org_id INT,
   IN in_plant_kpi_master_lookup_id INT,
   IN in_plant_kpi_master_config_id INT,
   IN in_category_id INT
)
BEGIN
    -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_id INT;
    DECLARE temp_site_id INT;
    DECLARE audit_category_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_tasks INT DEFAULT 0;     
    DECLARE total_rating INT DEFAULT 0;
    DECLARE closed_tasks INT DEFAULT 0;
    DECLARE achieved_value INT DEFAULT 0;
    DECLARE unit_val VARCHAR(50);    
    DECLARE closed_status_id INT;
    
    -- Cursor to select each relevant site and their date range
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
	
    -- Get audit category id
    SELECT id 
    INTO audit_category_id 
    FROM task_categories 
    WHERE name = 'Audit Management' 
      AND organisation_id = in_org_id 
      AND status = 1 
    LIMIT 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done = 1 THEN
            LEAVE site_loop;
        END IF;
        
        -- Get the 'Closed' status id
        SELECT id 
        INTO closed_status_id 
        FROM task_statuses 
        WHERE name = 'Closed' AND organisation_id = in_org_id AND status = 1
        LIMIT 1;
    
        -- Count closed tasks
        SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO closed_tasks
        FROM tasks AS t
        JOIN task_status_users AS tsu ON t.id = tsu.task_id
        WHERE t.organisation_id = in_org_id
          AND t.category_id = audit_category_id
          AND t.site_id = temp_site_id     -- fixed alias
          AND t.status = 1
          AND t.task_status = closed_status_id
          AND tsu.created_on <= t.due_date
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;
          
        -- Get unit
        SELECT unit 
        INTO unit_val
        FROM plant_kpi_master_lookup
        WHERE id = in_plant_kpi_master_lookup_id
        LIMIT 1;

        -- Calculate achieved_value
        IF unit_val = 'Percentage' THEN
            SELECT IFNULL(COUNT(*),0) INTO total_tasks
            FROM tasks t
            WHERE t.organisation_id = in_org_id
              AND t.category_id = audit_category_id
              AND t.site_id = temp_site_id   -- fixed alias
              AND t.status = 1
              AND t.created_on BETWEEN temp_start_date AND temp_end_date;
			
            IF total_tasks > 0 THEN
                SET achieved_value = ROUND((closed_tasks / total_tasks) * 100.0); -- fixed division
            ELSE
                SET achieved_value = 0;
            END IF;
        ELSE
            SET achieved_value = closed_tasks;
        END IF;
	
        -- Determine rating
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

        -- Update site_kpis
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

            // Counts distinct closed tasks at the site in the range whose task category is active
            // and either user-created or named 'PSSR'. The 'Percentage' base uses the
            // same join without the status condition. For example, 5 closed of 20 gives 25, which
            // is then rated with the rating_1..rating_5 thresholds. A missing 'Closed' status or
            // config ends the loop after the current site through the NOT FOUND handler.
            // in_category_id is accepted but not read.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_tasks_closure`(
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
    DECLARE closed_status_id INT DEFAULT 0;
    DECLARE closed_tasks INT DEFAULT 0;
    DECLARE unit_val VARCHAR(50);
    DECLARE achieved_value INT DEFAULT 0;
    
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

        -- Get the 'Closed' status id
        SELECT id 
        INTO closed_status_id 
        FROM task_statuses 
        WHERE name = 'Closed' AND organisation_id = in_org_id AND status = 1
        LIMIT 1;
    
        -- Count closed tasks
        SELECT COUNT(DISTINCT t.id) INTO closed_tasks
        FROM tasks AS t
        JOIN task_categories AS tc ON tc.id = t.category_id AND t.organisation_id = tc.organisation_id AND (tc.created_source = 'User' OR tc.name = 'PSSR') AND tc.status = 1
        WHERE t.organisation_id = in_org_id
          AND t.site_id = temp_site_id
          AND t.status = 1
          AND t.task_status = closed_status_id
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;
          
        -- Get unit
        SELECT unit 
        INTO unit_val
        FROM plant_kpi_master_lookup
        WHERE id = in_plant_kpi_master_lookup_id
        LIMIT 1;

        -- Calculate achieved_value
        IF unit_val = 'Percentage' THEN
            SELECT COUNT(DISTINCT t.id) INTO total_tasks
            FROM tasks t
			JOIN task_categories AS tc ON tc.id = t.category_id AND t.organisation_id = tc.organisation_id AND (tc.created_source = 'User' OR tc.name = 'PSSR') AND tc.status = 1
			WHERE t.organisation_id = in_org_id
			AND t.site_id = temp_site_id
			AND t.status = 1
			AND t.created_on BETWEEN temp_start_date AND temp_end_date;
			
            IF total_tasks > 0 THEN
                SET achieved_value = ROUND((closed_tasks / total_tasks) * 100.0); -- fixed division
            ELSE
                SET achieved_value = 0;
            END IF;
        ELSE
            SET achieved_value = closed_tasks;
        END IF;
	
        -- Determine rating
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

        -- Update site_kpis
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

            // Counts incidents at the site in the range that are in its first active category
            // whose name contains 'Injury', and whose checks text matches a "Treatment Of Injury"
            // value starting with 1 or 3. The category is looked up again for each site, because
            // categories are attached to sites. If a site has no such category, the empty SELECT
            // INTO sets done; the routine then clears done and the id, so the IS NULL branch
            // counts 0 for that site and the loop goes on to the next one.
            // The config is read once, before the cursor opens. The 'Binary' unit rates 0 at
            // rating_0 or more and 5 below it, so with rating_0 = 1, one qualifying incident drops
            // the site to 0. Any other unit uses the rating_1..rating_5 step thresholds.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_fac`(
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
    DECLARE total_incidents INT DEFAULT 0;
    DECLARE incident_rating INT DEFAULT 0;
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
        
        -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;
        
        -- Get Fire & Others category for this site
        SELECT imic.id
        INTO injury_category_id
        FROM incident_management_incident_categories imic
        JOIN incident_management_incident_category_sites imics 
              ON imics.category_id = imic.id
        WHERE imic.status = 1 
          AND imics.status = 1 
          AND imic.organisation_id = in_org_id 
          AND imics.site_id = temp_site_id 
          AND imic.category_name LIKE '%Injury%'
        LIMIT 1;
        
        -- Null check before counting
		IF done THEN
			SET done = 0;
			SET injury_category_id = NULL;
		END IF;
		IF injury_category_id IS NULL THEN
			SET total_incidents = 0;
		ELSE
        -- Count incidents with ""Treatment Of Injury"" = 1,3
        SELECT COUNT(*)
        INTO total_incidents
        FROM incident_management_incidents i
        JOIN incident_management_incident_checks c 
            ON i.id = c.incident_management_incident_id
        WHERE i.site_id = temp_site_id
          AND i.organisation_id = in_org_id
          AND i.created_on BETWEEN temp_start_date AND temp_end_date
          AND i.category_id = injury_category_id
          AND i.status = 1 
          AND c.status = 1
		  AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Treatment Of Injury""[^}]*""Value""[[:space:]]*:[[:space:]]*(1|3)';
          END IF;

        -- Evaluate incident_rating
        IF unit_val = 'Binary' THEN
            -- Special Binary Logic driven by rating_0
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            -- Threshold-based logic
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE id = temp_id
          AND site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");

            // Counts incidents at the site in the range that have both a 'Submit' and a
            // 'FIRReleased' status entry with at most 8 whole hours between them. TIMESTAMPDIFF
            // truncates, so a gap of 8 h 59 min still counts as 8. A release logged before submit
            // does not count. Each incident counts once, however many of its submit and release
            // entries meet the limit. The 'Binary' unit rates
            // by rating_0. Otherwise the rating is CEIL(count * 5 / rating_5), capped at 5; for
            // example, 4 incidents against rating_5 = 6 gives CEIL(3.33) = 4. Zero incidents, or a
            // rating_5 of NULL or 0, rates 0.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_fir_released`(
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
    DECLARE total_incidents INT DEFAULT 0;
    DECLARE incident_rating INT DEFAULT 0;
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
	
    -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;
    
    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;
        
        -- Count incidents where FIR Released is within 8 hours of Submit
		SELECT COUNT(DISTINCT i.id)
		INTO total_incidents
		FROM incident_management_incidents i
		JOIN incident_management_status_users su_submit ON su_submit.incident_management_id = i.id
		JOIN incident_management_incident_statuses s_submit ON s_submit.id = su_submit.incident_management_status_id AND s_submit.name = 'Submit' AND s_submit.organisation_id = in_org_id
		JOIN incident_management_status_users su_fir ON su_fir.incident_management_id = i.id 
        JOIN incident_management_incident_statuses s_fir ON s_fir.id = su_fir.incident_management_status_id AND s_fir.name = 'FIRReleased' AND s_fir.organisation_id = in_org_id
		WHERE i.site_id = temp_site_id
		  AND i.organisation_id = in_org_id
		  AND i.created_on BETWEEN temp_start_date AND temp_end_date
		  AND su_fir.created_on >= su_submit.created_on
		  AND TIMESTAMPDIFF(HOUR, su_submit.created_on, su_fir.created_on) <= 8
		  AND i.status = 1;        

        IF unit_val = 'Binary' THEN
		SET incident_rating = CASE 
			WHEN total_incidents >= rating0 THEN 0 
			ELSE 5 
		END;
		ELSE
		-- Normalized threshold rating
		SET incident_rating = CASE
			WHEN total_incidents = 0 THEN 0
			WHEN r5 IS NULL OR r5 = 0 THEN 0
			ELSE LEAST(5, CEIL(total_incidents * 5.0 / r5))
		END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE id = temp_id
          AND site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");

            // Counts every active incident at the site in the range that is in its first active
            // category whose name contains 'Fire'. No check values are tested. A site without such
            // a category sets done through the NOT FOUND handler; the routine then clears done
            // and fao_category_id, so that site counts 0 and the loop goes on to the next one.
            // The 'Binary' unit rates 0 once the count reaches rating_0; any other unit uses
            // the rating_1..rating_5 step thresholds.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_fire_other`(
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
    DECLARE total_incidents INT DEFAULT 0;
    DECLARE incident_rating INT DEFAULT 0;
    DECLARE fao_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
        
        -- Get unit and config thresholds
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;
        
        -- Get Fire & Others category for this site
		SELECT imic.id
		INTO fao_category_id
		FROM incident_management_incident_categories imic
		JOIN incident_management_incident_category_sites imics 
			  ON imics.category_id = imic.id
		WHERE imic.status = 1 
		  AND imics.status = 1 
		  AND imic.organisation_id = in_org_id 
		  AND imics.site_id = temp_site_id 
		  AND imic.category_name LIKE '%Fire%'
		LIMIT 1;

		-- Null check before counting
		IF done THEN
			SET done = 0;
			SET fao_category_id = NULL;
		END IF;
		IF fao_category_id IS NULL THEN
			SET total_incidents = 0;
		ELSE
			-- Count incidents
			SELECT COUNT(*)
			INTO total_incidents
			FROM incident_management_incidents i
			WHERE i.site_id = temp_site_id
			  AND i.organisation_id = in_org_id
			  AND i.category_id = fao_category_id
			  AND i.created_on BETWEEN temp_start_date AND temp_end_date
			  AND i.status = 1;
		END IF;

        -- Evaluate rating
        IF unit_val = 'Binary' THEN
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update site_kpis
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE id = temp_id
          AND site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");

            // Uses the same 'Injury' category lookup as the first-aid KPI, but counts incidents
            // whose checks text matches "Category of Incident" with a value starting with 1, 2 or
            // 3. An incident is counted once for each matching check row. A site without an
            // 'Injury' category counts 0, and the loop goes on past it once done and the id are
            // cleared. Rating works as in the other incident-management routines: rating_0
            // for 'Binary', step thresholds otherwise. For example, with thresholds 1, 2, 3, 4, 5,
            // two incidents rate 2.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_lost_time`(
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
    DECLARE total_incidents INT DEFAULT 0;
    DECLARE incident_rating INT DEFAULT 0;
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
    
    -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;
        
        -- Get Fire & Others category for this site
        SELECT imic.id
        INTO injury_category_id
        FROM incident_management_incident_categories imic
        JOIN incident_management_incident_category_sites imics 
              ON imics.category_id = imic.id
        WHERE imic.status = 1 
          AND imics.status = 1 
          AND imic.organisation_id = in_org_id 
          AND imics.site_id = temp_site_id 
          AND imic.category_name LIKE '%Injury%'
        LIMIT 1;
        
        -- Null check before counting
		IF done THEN
			SET done = 0;
			SET injury_category_id = NULL;
		END IF;
		IF injury_category_id IS NULL THEN
			SET total_incidents = 0;
		ELSE
        -- Count incidents with ""Category of Incident"" = 1,2,3
        SELECT COUNT(*)
        INTO total_incidents
        FROM incident_management_incidents i
        JOIN incident_management_incident_checks c 
            ON i.id = c.incident_management_incident_id
        WHERE i.site_id = temp_site_id
          AND i.organisation_id = in_org_id
          AND i.created_on BETWEEN temp_start_date AND temp_end_date
          AND i.category_id = injury_category_id
          AND i.status = 1 
          AND c.status = 1
		  AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Category of Incident""[^}]*""Value""[[:space:]]*:[[:space:]]*(1|2|3)';
          END IF;

        -- Evaluate incident_rating
        IF unit_val = 'Binary' THEN
            -- Special Binary Logic driven by rating_0
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            -- Threshold-based logic
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE id = temp_id
          AND site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");

            // Counts injury-category incidents whose "Treatment Of Injury" check value is 2
            // followed by \\b. The SQL string literal turns \\b into \b, a word boundary, so a
            // value such as 21 does not match. The category lookup, the handling when no category
            // is found, and the rating rules are the same as in the first-aid KPI.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_hospital_treatment`(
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
    DECLARE total_incidents INT DEFAULT 0;
    DECLARE incident_rating INT DEFAULT 0;
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
    
        -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;
        
        -- Get Fire & Others category for this site
        SELECT imic.id
        INTO injury_category_id
        FROM incident_management_incident_categories imic
        JOIN incident_management_incident_category_sites imics 
              ON imics.category_id = imic.id
        WHERE imic.status = 1 
          AND imics.status = 1 
          AND imic.organisation_id = in_org_id 
          AND imics.site_id = temp_site_id 
          AND imic.category_name LIKE '%Injury%'
        LIMIT 1;
        
        -- Null check before counting
		IF done THEN
			SET done = 0;
			SET injury_category_id = NULL;
		END IF;
		IF injury_category_id IS NULL THEN
			SET total_incidents = 0;
		ELSE
        -- Count incidents with ""Treatment Of Injury"" = 2
        SELECT COUNT(*)
        INTO total_incidents
        FROM incident_management_incidents i
        JOIN incident_management_incident_checks c ON i.id = c.incident_management_incident_id
        WHERE i.site_id = temp_site_id
          AND i.organisation_id = in_org_id
          AND i.created_on BETWEEN temp_start_date AND temp_end_date
          AND i.category_id = injury_category_id
          AND i.status = 1 
          AND c.status = 1
          AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Treatment Of Injury""[^}]*""Value""[[:space:]]*:[[:space:]]*2\\b';
		END IF;

        -- Evaluate incident_rating
        IF unit_val = 'Binary' THEN
            -- Special Binary Logic driven by rating_0
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            -- Threshold-based logic
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE id = temp_id
          AND site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");
        }

        /// <summary>
        /// Down migration: removes the sps
        /// </summary>
        public override void Down()
        {
            // Drops the same seventeen routines that Up creates, under the same names, and IF
            // EXISTS keeps Down from failing when some are already gone. Nothing is recreated, so
            // any routine of these names that existed before Up ran is not restored.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incidents;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_reported_users_count;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_tickets_duedate;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_audit_duedate;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_closure;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fac;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fir_released;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_other;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_lost_time;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_hospital_treatment;");
        }
    }
}
