/*
 * Installs six MySQL stored procedures that recompute employee KPI figures in place. Five per-KPI
 * procedures walk a cursor over active user_kpis rows for one organisation, lookup and config.
 * Each one counts or sums the matching source records inside that row's start and end dates, then
 * writes achieved_number and a rating scaled to 5 back to the same row. The rating procedure
 * averages those achieved_rating values per user and KPI master into user_kpi_rating, so its
 * output reflects the others only after they have run. Down drops the same six procedures.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number.
    /// TransactionBehavior.Default runs Up inside the runner's transaction, but MySQL commits each
    /// DROP and CREATE PROCEDURE implicitly, so a failure part way through leaves the earlier
    /// procedures in place.
    /// </summary>
    [Migration(250809205015, TransactionBehavior.Default)]
    public class AddNewEmployeeKpiRelatedStoredProcedures : Migration
    {
        /// <summary>
        /// Every procedure is rebuilt from scratch. Each CREATE body goes to the server as a single
        /// Execute.Sql statement, so no DELIMITER change is needed around the semicolons inside it.
        /// </summary>
        public override void Up()
        {
            // CREATE PROCEDURE fails when the name already exists, so dropping first lets Up run
            // against a database that already holds any of these procedures.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");

            // For each active user_kpis row, counts that user's active incidents in the
            // organisation whose incident_created_on lies in the row's inclusive start..end range.
            // A NULL or 0 in_category_id counts every division; any other value counts only that
            // division_id. The rating is count / expected * 5, capped at 5, and is 0 when expected
            // is NULL or 0: 3 incidents against 4 expected gives 3.75, and 9 against 4 gives 5.
            // The UPDATE also matches id = temp_id, so only the fetched row changes. The NOT FOUND
            // handler sets done when the cursor is exhausted, which ends the loop.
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

            // Uses the same cursor and update pattern, but achieved_number is the total course
            // duration in hours. Only the user's active participations count, in active COMPLETED
            // batches of the organisation's active courses whose batch start_date falls in the KPI
            // range. Each course contributes weeks * 168 + days * 24 + hrs, so 1 week, 2 days and
            // 3 hours gives 219. A course with any of those NULL yields NULL, which SUM skips, and
            // IFNULL turns "no rows" into 0. Against 300 expected hours, 219 rates 3.65, with the
            // rating capped at 5.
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

            // Counts the user's active assignments to active tasks of the organisation that were
            // created in the KPI range and whose task_status is the organisation's 'Closed' status
            // id. The same NULL/0 rule applies to category_id. If no 'Closed' status exists, the
            // id is NULL, no task matches, and the count is 0. With unit 'Percentage',
            // achieved_number is the rounded share of closed tasks among all assigned tasks in the
            // range (3 of 4 gives 75, no tasks gives 0), so 75 against 80 expected rates 4.6875.
            // With any other unit it is the closed count. The rating is capped at 5.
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

            // Groups active user_kpis rows under active configs of each active KPI master in the
            // organisation by user and master. It averages their achieved_rating, rounds to 2
            // places and caps the result at 5, so ratings of 5, 3.75 and 2 give 3.58. Each group
            // is inserted with created_by and modified_by fixed at 1. When the insert hits an
            // existing unique key, that row's rating, modified_on and modified_by are overwritten
            // and its status is set back to 1. A rerun therefore refreshes rows rather than adding
            // them only where such a key covers the user and master.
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

            // Counts the active incidents the user created in the organisation within the KPI
            // range, each joined to an active checks row. The checks text must hold, inside one
            // brace-delimited object, a "Check" of "Category of Incident" followed later by a
            // "Value" starting with 1, 2 or 3. Each doubled quote in this C# verbatim string
            // reaches MySQL as one double quote. An incident with several matching checks rows is
            // counted once per row. The rating here has no cap, so 8 incidents against 4 expected
            // gives 10.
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
			ON i.incident_id = c.incident_id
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


            // Same as the 1/2/3 procedure except that the pattern accepts a "Value" starting with
            // 4 or 5. Its rating likewise has no cap at 5.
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
			ON i.incident_id = c.incident_id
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
        }

        /// <summary>
        /// Drops all six procedures. IF EXISTS lets Down succeed even if some of them were never
        /// created or were already removed.
        /// </summary>
        public override void Down()
        {
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_rating;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");
        }
    }
}
