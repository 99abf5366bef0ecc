/*
 * Replaces the two stored procedures that recompute employee KPI progress from incident records.
 * Up drops each one if present and creates it again, and Down does the same drop-then-create from
 * its own copy of the SQL. Each procedure walks the active user_kpis rows matching an
 * organisation, lookup id and config id. For each row it counts that user's active incidents
 * inside the KPI date window whose check data carries a Category of Incident value in its set, and
 * writes the count and a 0 to 5 rating back to that row. The two procedures differ only in the
 * category values their regex accepts.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so this one runs before
    /// 251024112501 and 251027000000. Changing the number changes that order, and already-migrated
    /// databases would treat the migration as not yet applied.
    /// </summary>
    [Migration(251023135815)]
    public class FixEmployeeKpiStoredProcedures : Migration
    {
        public override void Up()
        {
            // CREATE PROCEDURE fails if the name is already taken, so each procedure is dropped
            // first; IF EXISTS keeps the drop from failing on a database where the procedure was
            // never created.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");
            
            // The NOT FOUND handler sets done only when FETCH runs past the last user_kpis row,
            // and the IF right after FETCH leaves the loop before the stale variables are used.
            // The inner SELECT COUNT(*) always returns a row, so it cannot trip the handler.
            // Doubled quotes are the verbatim-string escape, so MySQL receives plain quotes around
            // Check and Value. Because [^}]* cannot cross a closing brace, the Category of
            // Incident check and its Value of 1, 2 or 3 must sit in the same braced object, with
            // Check first.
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
                     ELSE LEAST(5,(total_incidents / temp_expected_numbers) * 5)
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

            // The rating uses MySQL's decimal division. With 3 incidents against 4 expected, 3/4*5
            // computes 3.75, while 12 against 10 gives 6, which LEAST caps at 5; a null or zero
            // expected_numbers skips the division and rates 0. BETWEEN includes both window ends,
            // and matching id = temp_id means only the cursor's current row is updated. This
            // procedure accepts a Value of 4 or 5 instead of 1 to 3 and is otherwise the same.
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
                     ELSE LEAST(5,(total_incidents / temp_expected_numbers) * 5)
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
        /// Down drops and recreates both procedures rather than only dropping them, so after a
        /// rollback the procedures still exist under these names, with the bodies written below.
        /// </summary>
        public override void Down()
        {
            // This is the same drop guard as in Up: without it, the CREATE statements would fail
            // on the names already in place.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category45;");

            // Rebuilds the procedure for Category of Incident values 1 to 3, using the same cursor
            // loop, count and rating as described for Up.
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
                     ELSE LEAST(5,(total_incidents / temp_expected_numbers) * 5)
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

            // Rebuilds the procedure for values 4 and 5. Any change to either procedure's SQL in
            // Up needs a matching decision here, since a rollback reinstates exactly this text.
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
                     ELSE LEAST(5,(total_incidents / temp_expected_numbers) * 5)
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
    }
}
