/*
 * Replaces sp_employeekpi_tasks_hod_department with a definition whose two task counts apply no
 * category filter, while keeping the same four parameters. Its version is higher than that of
 * AddEmployeeKPIStoredProcedures, so FluentMigrator runs it later and this definition is the one
 * that stays. Down drops the procedure without recreating the earlier definition, so rolling back
 * only this migration leaves no procedure of that name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_28
{
    [Migration(251107152000, TransactionBehavior.None)]
    public class AddEmployeeKpiTaskHodDepartmentStoredProcedure : Migration
    {
        public override void Up()
        {
            // Dropping and Altering only single stored procedure
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks_hod_department;");
            // For each active KPI row, a user with no 'HOD' role row for the organisation is
            // skipped. Other users get tasks counted once each when an active assignee shares an
            // active department with the HOD (the HOD included) and the task was created inside
            // the inclusive window. closed_tasks also requires the organisation's 'Closed' status
            // id. With the Percentage unit, 2 closed of 3 gives ROUND(66.67) = 67, and an expected
            // 75 then rates 67/75*5, about 4.47.
            Execute.Sql("CREATE PROCEDURE sp_employeekpi_tasks_hod_department(IN in_org_id INT, IN in_user_kpi_master_lookup_id INT, IN in_category_id INT, IN in_user_kpi_master_config_id INT) BEGIN DECLARE done INT DEFAULT FALSE; DECLARE temp_id INT; DECLARE temp_user_id INT; DECLARE temp_expected_numbers INT; DECLARE temp_start_date DATETIME; DECLARE temp_end_date DATETIME; DECLARE closed_tasks INT DEFAULT 0; DECLARE total_tasks INT DEFAULT 0; DECLARE closed_status_id INT; DECLARE achieved_value INT DEFAULT 0; DECLARE unit_val VARCHAR(32); DECLARE is_hod INT DEFAULT 0; DECLARE cur CURSOR FOR SELECT id, user_id, expected_numbers, start_date, end_date FROM user_kpis WHERE organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE; SELECT id INTO closed_status_id FROM task_statuses WHERE name = 'Closed' AND organisation_id = in_org_id LIMIT 1; SET done = FALSE; OPEN cur; user_loop: LOOP FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date; IF done THEN LEAVE user_loop; END IF; SELECT COUNT(*) INTO is_hod FROM user_acm_role uar JOIN acm_roles ar ON ar.id = uar.acm_role_id WHERE uar.user_id = temp_user_id AND uar.org_id = in_org_id AND ar.name = 'HOD' AND ar.status = 1; IF is_hod = 0 THEN ITERATE user_loop; END IF; SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO closed_tasks FROM tasks t JOIN task_assignees ta ON ta.task_id = t.id WHERE t.organisation_id = in_org_id AND t.status = 1 AND ta.status = 1 AND t.task_status = closed_status_id AND ta.user_id IN (SELECT DISTINCT ud2.user_id FROM user_departments ud2 WHERE ud2.department_id IN (SELECT ud.department_id FROM user_departments ud WHERE ud.user_id = temp_user_id AND ud.status = 1) AND ud2.status = 1) AND t.created_on BETWEEN temp_start_date AND temp_end_date; SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO total_tasks FROM tasks t JOIN task_assignees ta ON ta.task_id = t.id WHERE t.organisation_id = in_org_id AND t.status = 1 AND ta.status = 1 AND ta.user_id IN (SELECT DISTINCT ud2.user_id FROM user_departments ud2 WHERE ud2.department_id IN (SELECT ud.department_id FROM user_departments ud WHERE ud.user_id = temp_user_id AND ud.status = 1) AND ud2.status = 1) AND t.created_on BETWEEN temp_start_date AND temp_end_date; SELECT unit INTO unit_val FROM user_kpi_master_lookup WHERE id = in_user_kpi_master_lookup_id LIMIT 1; IF unit_val = 'Percentage' THEN IF total_tasks > 0 THEN SET achieved_value = ROUND((closed_tasks * 100.0) / total_tasks); ELSE SET achieved_value = 0; END IF; ELSE SET achieved_value = closed_tasks; END IF; UPDATE user_kpis SET achieved_number = achieved_value, achieved_rating = CASE WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 THEN 0 ELSE LEAST((achieved_value / temp_expected_numbers) * 5, 5) END WHERE user_id = temp_user_id AND organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND id = temp_id AND status = 1; END LOOP; CLOSE cur; END;");
        }

        public override void Down()
        {
            // To get the category-filtering HOD procedure back after this,
            // AddEmployeeKPIStoredProcedures must be rolled back and applied again.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks_hod_department;");
        }
    }
}
