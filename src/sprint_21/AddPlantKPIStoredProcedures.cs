/*
 * Installs six MySQL stored procedures that score plant KPIs and write the scores back to
 * site_kpis. Each procedure walks the active site_kpis rows for one organisation, KPI lookup and
 * KPI config. For each row it computes an achieved number for that row's site and start-to-end
 * period, then maps it to a rating from 0 to 5 using the config row's five thresholds. The number
 * is a count of incidents, of distinct reporting users, of tasks, or of closed tasks. In
 * Percentage mode it is closed tasks as a share of all such tasks. The procedures return no result
 * set and only update site_kpis. Up first drops any existing copies and then creates them, and
 * Down drops all of them.
 */
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
/// <summary>
/// FluentMigrator orders migrations by this version number and records it once the migration is
/// applied, so the number must stay unique among the project's migrations.
/// </summary>
[Migration(250822193800)]
public class AddPlantKPIStoredProcedures : Migration
{
    /// <summary>
    /// Drops all six procedures first and then creates them. Each procedure body goes to the
    /// database whole, in one Execute.Sql call.
    /// </summary>
    public override void Up()
    {
         // CREATE PROCEDURE fails when a procedure of that name already exists. Dropping with IF
         // EXISTS lets Up replace earlier copies and still succeed on a database that has none.
         Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incidents;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incident_reported_users_count;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_tickets_duedate;");
    Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_audit_duedate;");
     Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_closure;");
    // This procedure scores each active site_kpis row for the organisation, lookup and config. It
    // counts active incidents at the site whose creation time is inside the row's period. BETWEEN
    // includes both the start and the end date. A NULL in_category_id counts every division. The
    // rating goes to the first threshold the count is strictly below. With thresholds 2, 4, 6, 8
    // and 10, a count of 5 gives rating 2, and 10 or more gives 5. The rating is reset to NULL for
    // each site, so a missing or inactive config row stores NULL as the rating. An empty SELECT
    // INTO also raises NOT FOUND, which sets done, so done is cleared after each site's update.
    Execute.Sql(
            @"CREATE PROCEDURE `sp_plantkpi_incidents`(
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
        SET done = 0;

    END LOOP;

    CLOSE cur;
END");

          // This works the same way as sp_plantkpi_incidents, but it counts active tasks by
          // site_id, category_id and created_on. total_rating is reset for each site, so a
          // missing config row stores NULL as the rating.
          Execute.Sql(
            @"CREATE PROCEDURE `sp_plantkpi_tasks`(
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

        -- Calculate total_tasks
        SELECT IFNULL(COUNT(*), 0) INTO total_tasks
        FROM tasks AS t
        WHERE t.organisation_id = in_org_id
          AND (in_category_id IS NULL OR t.category_id = in_category_id)
          AND t.site_id = temp_site_id
          AND t.status = 1
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;

        SET total_rating = NULL;

        -- Determine incident_rating based on threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN total_tasks < rating_1 THEN 0
                WHEN total_tasks < rating_2 THEN 1
                WHEN total_tasks < rating_3 THEN 2
                WHEN total_tasks < rating_4 THEN 3
                WHEN total_tasks < rating_5 THEN 4
                ELSE 5
            END
        INTO total_rating
        FROM plant_kpi_master_config
        WHERE id = in_plant_kpi_master_config_id
          AND status = 1
        LIMIT 1;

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
        SET done = 0;

    END LOOP;

    CLOSE cur;
END");

         // Works like sp_plantkpi_incidents, but stores COUNT(DISTINCT user_id) over the same
         // incident filter. For example, 5 matching incidents reported by 3 users give 3, and
         // incidents with a NULL user_id are not counted. The second parameter is the config id
         // and the third is the lookup id, the reverse of the order in the other five procedures,
         // so callers must pass them positionally in this order. users_rating is reset to NULL for
         // each site, so a missing or inactive config row stores NULL as the rating.
         Execute.Sql(
            @"CREATE PROCEDURE `sp_plantkpi_incident_reported_users_count`(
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

    -- Cursor for relevant plant_kpis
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
        SET done = 0;
    END LOOP;

    CLOSE cur;
END");

         // Counts distinct tasks created in the period that link through an active entity_tasks
         // row with acm_module_id 12 to an active incident. That incident must have
         // incident_status 'Closed' and at least one incident_status_users row created on or
         // before its due_date. Several status rows per incident would repeat a task in the join,
         // so COUNT(DISTINCT t.id) counts each task once. If the lookup's unit is 'Percentage',
         // the result is that count over all active linked tasks for the site and period, whatever
         // the incident status. For example, 3 of 4 gives ROUND(0.75 * 100) = 75, and 0 total
         // tasks gives 0. For any other unit, or a missing lookup row with unit_val left NULL, the
         // result is the closed count. done is cleared after each update because an empty SELECT
         // INTO raises NOT FOUND.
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
          AND isu.created_date <= i.due_date
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;
          
          -- Get unit from user_kpi_master_lookup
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
        SET done = 0;

    END LOOP;

    CLOSE cur;
END");

    // Looks up the organisation's active 'Audit Management' task category once, before the cursor
    // opens. If there is none, audit_category_id stays NULL, the category test matches no task,
    // and every site gets 0. The closed count takes audit tasks whose task_status is the org's
    // active 'Closed' status id and which have a task_status_users row created on or before the
    // task's due_date. It is distinct per task, since a task can have several such rows.
    // Percentage mode divides by all active audit tasks for the site and period, so for example 2
    // of 3 gives ROUND(66.67) = 67. done is set to 0 at the top of each pass, before FETCH, so a
    // NOT FOUND raised by the category lookup or an empty lookup inside the loop cannot end the
    // loop early.
    Execute.Sql(
            @"CREATE PROCEDURE `sp_plantkpi_tasks_audit_duedate`(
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
        SET done = 0;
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

// task_categories is joined on the task's own category, so only tasks in an active 'User'-created
// or 'PSSR' category count, each once through COUNT(DISTINCT t.id). Percentage
// mode is closed tasks over all tasks for the site and period, for example 7 of 9 gives
// ROUND(77.8) = 78.
Execute.Sql(
            @"CREATE PROCEDURE `sp_plantkpi_tasks_closure`(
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
        SET done = 0;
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
        JOIN task_categories AS tc ON t.organisation_id = tc.organisation_id AND t.category_id = tc.id AND (tc.created_source = 'User' OR tc.name = 'PSSR') AND tc.status = 1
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
			JOIN task_categories AS tc ON t.organisation_id = tc.organisation_id AND t.category_id = tc.id AND (tc.created_source = 'User' OR tc.name = 'PSSR') AND tc.status = 1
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
} 

    /// <summary>
    /// Drops the six procedures that Up creates. IF EXISTS lets Down finish even when some of them
    /// were never created.
    /// </summary>
    public override void Down()
    {
        // Dropping the procedures leaves the achieved_number and achieved_rating values already
        // written to site_kpis unchanged.
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incidents;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incident_reported_users_count;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_tickets_duedate;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_audit_duedate;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks_closure;");
    }
}
}
