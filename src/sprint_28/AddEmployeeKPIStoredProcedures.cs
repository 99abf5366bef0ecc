/*
 * Installs three MySQL stored procedures that score user KPIs. Each one uses a cursor to walk the
 * active user_kpis rows for one organisation, lookup id and config id. For each row it counts
 * matching incidents or tasks between start_date and end_date, then writes achieved_number and a
 * 0–5 achieved_rating back to that row. The three procedures share one parameter list and one
 * rating formula, and none calls another. AddEmployeeKpiTaskHodDepartmentStoredProcedure has a
 * higher version, so FluentMigrator runs it later, and its HOD procedure replaces the one created
 * here.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_28
{
    /// <summary>
    /// TransactionBehavior.None runs these statements outside a transaction, so a failure part way
    /// through leaves the procedures created so far in place. The DROP PROCEDURE IF EXISTS before
    /// each CREATE lets a rerun proceed over them.
    /// </summary>
    [Migration(251105175000, TransactionBehavior.None)]
    public class AddEmployeeKPIStoredProcedures : Migration
    {
        /// <summary>
        /// In the HOD procedure, 'Closed' is looked up in task_statuses once per call. SET done =
        /// FALSE follows because an empty lookup fires the NOT FOUND handler, which would end the
        /// loop at its first check. In that case closed_status_id stays NULL and closed_tasks is 0.
        /// A task counts when any active assignee has an active user_departments row in one of the
        /// HOD's active departments. The unit is re-read on every iteration, and any value other
        /// than 'Percentage' scores the raw closed count.
        /// </summary>
        public override void Up()
        {
            // Stored Procedure for KPI 'No. of reportable accidents/incidents logged by him/her'
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_reportable_accidents;");
            // The user's department comes from their active user_departments row with the highest
            // id; a NULL department gives a count of 0. Incidents are joined to active check rows,
            // and COUNT(*) counts joined pairs, so an incident with two matching checks adds 2. In
            // the verbatim string each "" becomes one double quote, and '\\{' reaches the regex as
            // a literal brace. [^}]* keeps the match inside one JSON object, with "Check":
            // "Category of Incident" before "Value": 1, 2 or 3. The rating LEAST(5, total /
            // expected * 5) turns 3 of 4 into 3.75, and 10 of 4 into 5.
            Execute.Sql(@"
                            CREATE PROCEDURE sp_employeekpi_reportable_accidents(
                                IN in_org_id INT,
                                IN in_user_kpi_master_lookup_id INT,
                                IN in_category_id INT,
                                IN in_user_kpi_master_config_id INT
                            )
                            BEGIN
                                DECLARE done INT DEFAULT 0;
                                DECLARE temp_id INT;
                                DECLARE temp_user_id INT;
                                DECLARE temp_expected_numbers INT;
                                DECLARE temp_start_date DATETIME;
                                DECLARE temp_end_date DATETIME;
                                DECLARE total_incidents INT;
                                DECLARE temp_department_id INT;

                                DECLARE cur CURSOR FOR
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                        AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                        AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                        AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;
                                    IF done THEN
                                        LEAVE user_loop;
                                    END IF;

                                    SELECT department_id INTO temp_department_id
                                    FROM user_departments
                                    WHERE user_id = temp_user_id AND status = 1
                                    ORDER BY id DESC LIMIT 1;

                                    IF temp_department_id IS NULL THEN
                                        SET total_incidents = 0;
                                    ELSE
                                        SELECT COUNT(*) INTO total_incidents
                                        FROM incident_management_incidents i
                                        JOIN incident_management_incident_checks c
                                            ON i.id = c.incident_management_incident_id
                                        WHERE i.department_id = temp_department_id
                                            AND i.organisation_id = in_org_id
                                            AND i.created_on BETWEEN temp_start_date AND temp_end_date
                                            AND i.status = 1
                                            AND c.status = 1
                                            AND c.checks REGEXP '\\{[^}]*""Check""[[:space:]]*:[[:space:]]*""Category of Incident""[^}]*""Value""[[:space:]]*:[[:space:]]*(1|2|3)';
                                    END IF;

                                    UPDATE user_kpis
                                    SET achieved_number = total_incidents,
                                        achieved_rating = CASE
                                            WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 THEN 0
                                            ELSE LEAST(5, (total_incidents / temp_expected_numbers) * 5)
                                        END
                                    WHERE user_id = temp_user_id
                                        AND organisation_id = in_org_id
                                        AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                        AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                        AND id = temp_id
                                        AND status = 1;
                                END LOOP;

                                CLOSE cur;
                            END;
                            ");


            // Stored Procedure for KPI 'No. of Fires accidents logged by him/her'
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_fire_accident;");
            // The fire category id is read once per call by the name 'Fire and others'. SET done =
            // 0 after that lookup is needed because an empty result fires the NOT FOUND handler,
            // which would end the loop before the first row. With no such category,
            // fire_category_id stays NULL, the equality never matches, and every count is 0. An
            // incident counts once if its department is any of the user's active departments in
            // the organisation, with the window inclusive at both ends. Example: 2 fires against
            // an expected 1 gives 10, capped to 5.
            Execute.Sql("CREATE PROCEDURE sp_employeekpi_incidents_fire_accident(IN in_org_id INT, IN in_user_kpi_master_lookup_id INT, IN in_category_id INT, IN in_user_kpi_master_config_id INT) BEGIN DECLARE done INT DEFAULT 0; DECLARE temp_id INT; DECLARE temp_user_id INT; DECLARE temp_expected_numbers INT; DECLARE temp_start_date DATETIME; DECLARE temp_end_date DATETIME; DECLARE total_incidents INT; DECLARE fire_category_id INT; DECLARE cur CURSOR FOR SELECT id, user_id, expected_numbers, start_date, end_date FROM user_kpis WHERE organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1; SELECT id INTO fire_category_id FROM incident_management_incident_categories WHERE category_name = 'Fire and others' AND organisation_id = in_org_id AND status = 1 LIMIT 1; SET done = 0; OPEN cur; user_loop: LOOP FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date; IF done THEN LEAVE user_loop; END IF; SELECT COUNT(*) INTO total_incidents FROM incident_management_incidents i WHERE i.organisation_id = in_org_id AND i.status = 1 AND i.category_id = fire_category_id AND i.department_id IN (SELECT department_id FROM user_departments WHERE user_id = temp_user_id AND organisation_id = in_org_id AND status = 1) AND i.created_on BETWEEN temp_start_date AND temp_end_date; UPDATE user_kpis SET achieved_number = total_incidents, achieved_rating = CASE WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 THEN 0 ELSE LEAST(5, (total_incidents / temp_expected_numbers) * 5) END WHERE id = temp_id AND user_id = temp_user_id AND organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; END LOOP; CLOSE cur; END;");

            // Stored Procedure for KPI 'Tasks closed by HOD's dept'
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks_hod_department;");
            // Only users holding an active HOD role are scored; for everyone else the loop
            // iterates without updating, so their rows keep their old values. A task counts once,
            // however many department assignees it has. With the Percentage unit, 3 closed of 4 total gives ROUND(75.0) = 75, and
            // zero total tasks gives 0. This version filters by in_category_id, where 0 or NULL
            // means all categories.
            Execute.Sql("CREATE PROCEDURE sp_employeekpi_tasks_hod_department(IN in_org_id INT, IN in_user_kpi_master_lookup_id INT, IN in_category_id INT, IN in_user_kpi_master_config_id INT) BEGIN DECLARE done INT DEFAULT FALSE; DECLARE temp_id INT; DECLARE temp_user_id INT; DECLARE temp_expected_numbers INT; DECLARE temp_start_date DATETIME; DECLARE temp_end_date DATETIME; DECLARE closed_tasks INT DEFAULT 0; DECLARE total_tasks INT DEFAULT 0; DECLARE closed_status_id INT; DECLARE achieved_value INT DEFAULT 0; DECLARE unit_val VARCHAR(32); DECLARE is_hod INT DEFAULT 0; DECLARE cur CURSOR FOR SELECT id, user_id, expected_numbers, start_date, end_date FROM user_kpis WHERE organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE; SELECT id INTO closed_status_id FROM task_statuses WHERE name = 'Closed' AND organisation_id = in_org_id LIMIT 1; SET done = FALSE; OPEN cur; user_loop: LOOP FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date; IF done THEN LEAVE user_loop; END IF; SELECT COUNT(*) INTO is_hod FROM user_acm_role uar JOIN acm_roles ar ON ar.id = uar.acm_role_id WHERE uar.user_id = temp_user_id AND uar.org_id = in_org_id AND ar.name = 'HOD' AND ar.status = 1; IF is_hod = 0 THEN ITERATE user_loop; END IF; SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO closed_tasks FROM tasks t JOIN task_assignees ta ON ta.task_id = t.id WHERE t.organisation_id = in_org_id AND (in_category_id IS NULL OR in_category_id = 0 OR t.category_id = in_category_id) AND t.status = 1 AND ta.status = 1 AND t.task_status = closed_status_id AND ta.user_id IN (SELECT DISTINCT ud2.user_id FROM user_departments ud2 WHERE ud2.department_id IN (SELECT ud.department_id FROM user_departments ud WHERE ud.user_id = temp_user_id AND ud.status = 1) AND ud2.status = 1) AND t.created_on BETWEEN temp_start_date AND temp_end_date; SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO total_tasks FROM tasks t JOIN task_assignees ta ON ta.task_id = t.id WHERE t.organisation_id = in_org_id AND (in_category_id IS NULL OR in_category_id = 0 OR t.category_id = in_category_id) AND t.status = 1 AND ta.status = 1 AND ta.user_id IN (SELECT DISTINCT ud2.user_id FROM user_departments ud2 WHERE ud2.department_id IN (SELECT ud.department_id FROM user_departments ud WHERE ud.user_id = temp_user_id AND ud.status = 1) AND ud2.status = 1) AND t.created_on BETWEEN temp_start_date AND temp_end_date; SELECT unit INTO unit_val FROM user_kpi_master_lookup WHERE id = in_user_kpi_master_lookup_id LIMIT 1; IF unit_val = 'Percentage' THEN IF total_tasks > 0 THEN SET achieved_value = ROUND((closed_tasks * 100.0) / total_tasks); ELSE SET achieved_value = 0; END IF; ELSE SET achieved_value = closed_tasks; END IF; UPDATE user_kpis SET achieved_number = achieved_value, achieved_rating = CASE WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 THEN 0 ELSE LEAST((achieved_value / temp_expected_numbers) * 5, 5) END WHERE user_id = temp_user_id AND organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND id = temp_id AND status = 1; END LOOP; CLOSE cur; END; ");
        }

        /// <summary>
        /// Drops the procedures in the reverse order of creation. IF EXISTS lets each drop succeed
        /// when the procedure is already gone. For example, FluentMigrator first runs the Down of
        /// the higher-versioned AddEmployeeKpiTaskHodDepartmentStoredProcedure, which removes the
        /// HOD procedure. Values the procedures already wrote into user_kpis are left unchanged.
        /// </summary>
        public override void Down()
        {
            // Dropping the all stored procedures created
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks_hod_department;");
            // None of the three procedures calls another, so the order of these drops carries no
            // dependency.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_fire_accident;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_reportable_accidents;");
        }
    }
}
