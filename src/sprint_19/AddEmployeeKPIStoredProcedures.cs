/*
 * Installs three MySQL stored procedures that recompute achieved_number for the active user_kpis
 * rows of one organisation and one KPI master lookup, counting incidents, course hours or closed
 * tasks. All three follow the same steps: a cursor walks the matching rows, a NOT FOUND handler
 * sets done to end the loop, each row's start_date and end_date bound one aggregate, and the
 * result is written back. A null in_category_id turns the category filter off. Down drops all
 * three.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19;

[Migration(250805194506)]
public class AddEmployeeKPIStoredProcedures : Migration
{
    /// <summary>
    /// Each CREATE PROCEDURE is sent as a single Execute.Sql command, so the semicolons inside a
    /// body need no DELIMITER change of the kind the mysql command-line client requires.
    /// </summary>
    public override void Up()
    {
        // The incident category argument is matched against division_id, and BETWEEN includes both
        // ends of the KPI range. The UPDATE matches every active row for the user and lookup, not
        // just the fetched row, so it relies on each user having one such row; with several rows,
        // the range fetched last decides the stored count.
        Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_incidents`(
    IN in_org_id INT,
    IN in_user_kpi_master_lookup_id INT,
    IN in_category_id INT
)
BEGIN
    -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_user_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_incidents INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT user_id, start_date, end_date
        FROM user_kpis
        WHERE organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

    OPEN cur;

    user_loop: LOOP
        FETCH cur INTO temp_user_id, temp_start_date, temp_end_date;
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
          AND (in_category_id IS NULL OR division_id = in_category_id)
          AND incident_created_on BETWEEN temp_start_date AND temp_end_date
          AND status = 1;

        -- Update the achieved_number in user_kpis
        UPDATE user_kpis
        SET achieved_number = total_incidents
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END;
");

        // Each course contributes weeks*168 + days*24 + hrs hours; for example, 1 week, 2 days and
        // 3 hours gives 168 + 48 + 3 = 219. A batch counts when its start_date falls in the KPI
        // range and the participant, batch and course all have status 1. IFNULL turns an empty sum
        // into 0, and the category argument is compared with the course id.
        Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_courses`(
    IN in_org_id INT,
    IN in_user_kpi_master_lookup_id INT,
    IN in_category_id INT
)
BEGIN
    DECLARE done INT DEFAULT FALSE;
    DECLARE temp_user_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_hours INT;

    -- Cursor for relevant user_kpis
    DECLARE cur CURSOR FOR
        SELECT user_id, start_date, end_date
        FROM user_kpis
        WHERE organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

    OPEN cur;

    user_loop: LOOP
        FETCH cur INTO temp_user_id, temp_start_date, temp_end_date;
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
            AND (in_category_id IS NULL OR cb.course_id = in_category_id)
            AND bp.user_id = temp_user_id
            AND bp.batch_status = 1
            AND c.status = 1
            AND cb.status = 1
            AND bp.status = 1
            AND cb.start_date BETWEEN temp_start_date AND temp_end_date;

        -- Update achieved_number in user_kpis for this user
        UPDATE user_kpis
        SET achieved_number = total_hours
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END;");

        // Closed tasks are those whose task_status equals the id of the status named 'Closed',
        // created in range and assigned to the user. When the lookup's unit is 'Percentage', the
        // result is closed tasks as a rounded percentage of all assigned tasks; MySQL's / returns
        // a decimal, so 2 of 3 gives 66.67, which rounds to 67, and 0 tasks gives 0. Any other
        // unit stores the plain closed count.
        Execute.Sql(@"CREATE PROCEDURE `sp_employeekpi_tasks`(
    IN in_org_id INT,
    IN in_user_kpi_master_lookup_id INT,
    IN in_category_id INT
)
BEGIN
    DECLARE done INT DEFAULT FALSE;
    DECLARE temp_user_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE closed_tasks INT;
    DECLARE total_tasks INT;
    DECLARE closed_status_id INT;
    DECLARE achieved_value INT;
    DECLARE unit_val VARCHAR(32);
    
    -- Cursor to select each relevant user and their date range
    DECLARE cur CURSOR FOR
        SELECT user_id, start_date, end_date
        FROM user_kpis
        WHERE organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

    OPEN cur;

    user_loop: LOOP
        FETCH cur INTO temp_user_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE user_loop;
        END IF;
        
    -- Get the 'Closed' status id from the task_statuses table
    SELECT id INTO closed_status_id FROM task_statuses WHERE name = 'Closed' LIMIT 1;
    
        -- Only count tasks with status 'Closed'
        SELECT IFNULL(COUNT(*), 0) INTO closed_tasks
        FROM tasks AS t
        JOIN task_assignees AS ta ON ta.task_id = t.id
        WHERE t.organisation_id = in_org_id
          AND (in_category_id IS NULL OR t.category_id = in_category_id)
          AND ta.user_id = temp_user_id
          AND t.status = 1
          AND ta.status = 1
          AND t.task_status = closed_status_id         -- Ensures status is 'Closed'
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
				AND (in_category_id IS NULL OR t.category_id = in_category_id)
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
        SET achieved_number = achieved_value
        WHERE user_id = temp_user_id
          AND organisation_id = in_org_id
          AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END;");

    }

    /// <summary>
    /// IF EXISTS lets each drop succeed when that procedure is already absent.
    /// </summary>
    public override void Down()
    {
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_courses;");
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
    }
}
