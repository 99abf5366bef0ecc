/*
 * Replaces three MySQL stored procedures that recompute employee KPI progress. Each procedure
 * walks the active user_kpis rows for one organisation, lookup and config with a cursor. For each
 * row it counts that user's tasks or incidents inside the row's start_date to end_date window. It
 * then writes achieved_number and an achieved_rating back to that same row, scaled so that
 * reaching expected_numbers gives 5. Down drops the procedures again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, and this number is lower than
    /// the work-permit migration's, so this one runs first.
    /// </summary>
    [Migration(25_09_10_10_35_15)]
    public class AddEmployeeKpiRelatedFixedStoredProcedures : Migration
    {
        public override void Up()
        {
            // MySQL has no CREATE OR REPLACE for procedures, so these drops must run before the
            // CREATE statements, which would fail if a copy already exists; IF EXISTS keeps them
            // harmless on a fresh database.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");

            // The NOT FOUND handler also fires when the 'Closed' status SELECT INTO finds no row,
            // so done is reset to FALSE before the cursor opens; the status id then stays NULL and
            // closed_tasks is 0. A category of NULL or 0 counts tasks of every category. For a
            // 'Percentage' unit, 3 closed tasks out of 8 assigned gives ROUND(300.0/8) = 38; any
            // other unit stores the closed count as is. The rating is achieved/expected × 5,
            // capped at 5 by LEAST: 38 of 50 gives 3.8. When expected is NULL or 0 the rating is
            // 0.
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

            // Counts active incidents the user created in the window that have an active check row
            // matching the regex. Inside a single {...} object, since [^}]* cannot cross a closing
            // brace, the pattern needs "Check": "Category of Incident" followed later by "Value":
            // and an unquoted 1, 2 or 3. The doubled quotes are C# verbatim-string escapes that
            // reach MySQL as plain quotes. There is no LEAST cap on the rating, so 12 incidents
            // against 10 expected gives 1.2 × 5 = 6.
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

            // Uses the same cursor, count and rating logic as the category123 procedure; only the
            // regex differs, and it accepts a Category of Incident value of 4 or 5.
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
        /// IF EXISTS lets the rollback succeed even if some of the procedures were already dropped.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_tasks;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");
        }
    }
}
