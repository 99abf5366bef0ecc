/*
 * Installs new MySQL stored-procedure bodies that score KPI rows for sites and for users, and Down
 * puts earlier bodies back. Each procedure opens a cursor over the active site_kpis or user_kpis
 * rows that match its organisation, lookup and config ids. For each row it counts matching tasks
 * or incidents in that row's period and writes achieved_number and achieved_rating back to the
 * same row. A CONTINUE handler for NOT FOUND sets done. That flag ends the cursor loop, but any
 * SELECT ... INTO that finds nothing also sets it. Each CREATE is preceded by DROP PROCEDURE IF
 * EXISTS, because MySQL refuses to create a procedure whose name already exists.
 */
using FluentMigrator;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending order of this number and records it once
    /// applied, so Up runs only on a database that has not recorded it, and Down runs when rolling
    /// back past it. If the number is changed after being applied, the runner treats it as a new
    /// migration and runs Up again. The DROP IF EXISTS statements make that rerun replace the
    /// procedures instead of failing.
    /// </summary>
    [Migration(251124175000)]
    public class UpdateKpiStoredProcedures : Migration
    {
        /// <summary>
        /// The safety walkthrough, first-aid and hospitalisation procedures widen each period to
        /// whole days with CONCAT(DATE(...)). The tasks and fire procedures compare created_on with
        /// start_date and end_date exactly as stored, so there an end_date at 00:00:00 leaves out
        /// the rest of that day. Every procedure writes only achieved_number and achieved_rating,
        /// and only to the active row the cursor just fetched. The five DROP/CREATE pairs share no
        /// state, so their order among themselves does not matter; only each DROP must come before
        /// its CREATE.
        /// </summary>
        public override void Up()
        {
            // ---------------- KPI: HOD Safety Walkthrough (NO HOD name mapping version) ----------------
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_safety_walkthrough_by_hod;");

            // Rates each active site_kpis row by how many active Safety Walkthrough tasks HOD
            // users created at that site in the row's period. In MySQL a SELECT ... INTO that
            // finds no row raises NOT FOUND, and the CONTINUE handler catches it. If the threshold
            // lookup finds nothing, done is already 1 before the cursor opens and no row is
            // updated. The category lookup is a scalar subquery, so a missing category gives NULL,
            // and the -1 fallback yields a count of 0. The role test LOWER(name) LIKE 'hod%'
            // matches any active role whose name starts with hod in any case, such as 'HOD' or
            // 'Hod Production'; the version in Down matches only the exact name 'HOD'. The
            // created_on window runs from 00:00:00 on the start date to 23:59:59 on the end date,
            // so the time parts of start_date and end_date are ignored. Thresholds are tested from
            // r5 down and the first one met wins. For example, with r1..r5 = 1, 3, 5, 8, 12, a
            // count of 6 gives rating 3. With all thresholds 0, any count gives 5.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_safety_walkthrough_by_hod(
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

                        DECLARE hod_safetywalk_count INT DEFAULT 0;
                        DECLARE total_rating INT DEFAULT 0;

                        DECLARE r0 INT DEFAULT 0;
                        DECLARE r1 INT DEFAULT 0;
                        DECLARE r2 INT DEFAULT 0;
                        DECLARE r3 INT DEFAULT 0;
                        DECLARE r4 INT DEFAULT 0;
                        DECLARE r5 INT DEFAULT 0;

                        DECLARE safety_walk_category_id INT DEFAULT NULL;

                        DECLARE cur CURSOR FOR
                            SELECT id, site_id, start_date, end_date
                            FROM site_kpis
                            WHERE organisation_id = in_org_id
                              AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                              AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                              AND status = 1;

                        DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                        -- Get rating thresholds
                        SELECT c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
                        INTO r0, r1, r2, r3, r4, r5
                        FROM plant_kpi_master_config c
                        WHERE c.id = in_plant_kpi_master_config_id
                          AND c.status = 1
                        LIMIT 1;

                        -- Get 'Safety Walkthrough' category id
                        SELECT (SELECT id
                                FROM task_categories
                                WHERE name = 'Safety Walkthrough' AND organisation_id = in_org_id
                                LIMIT 1)
                        INTO safety_walk_category_id;

                        IF safety_walk_category_id IS NULL THEN
                            SET safety_walk_category_id = -1;
                        END IF;

                        OPEN cur;

                        site_loop: LOOP
                            FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
                            IF done = 1 THEN
                                LEAVE site_loop;
                            END IF;

                            -- Count Safety Walkthrough tasks created by HODs
                            SELECT IFNULL(COUNT(*), 0)
                            INTO hod_safetywalk_count
                            FROM tasks t
                            WHERE t.organisation_id = in_org_id
                              AND t.site_id = temp_site_id
                              AND t.category_id = safety_walk_category_id
                              AND t.status = 1
                              AND t.created_on BETWEEN 
                                  CONCAT(DATE(temp_start_date), ' 00:00:00') 
                                  AND CONCAT(DATE(temp_end_date), ' 23:59:59')
                              AND t.created_by IN (
                                  SELECT uar.user_id
                                  FROM user_acm_role uar
                                  JOIN acm_roles r ON r.id = uar.acm_role_id
                                  WHERE uar.org_id = in_org_id
                                    AND LOWER(r.name) LIKE 'hod%'
                                    AND r.status = 1
                              );

                            -- Determine rating based on thresholds
                            SET total_rating = CASE
                                WHEN hod_safetywalk_count >= r5 THEN 5
                                WHEN hod_safetywalk_count >= r4 THEN 4
                                WHEN hod_safetywalk_count >= r3 THEN 3
                                WHEN hod_safetywalk_count >= r2 THEN 2
                                WHEN hod_safetywalk_count >= r1 THEN 1
                                ELSE 0
                            END;

                            -- Update site_kpis record
                            UPDATE site_kpis
                            SET achieved_number = hod_safetywalk_count,
                                achieved_rating = total_rating
                            WHERE id = temp_id
                              AND site_id = temp_site_id
                              AND organisation_id = in_org_id
                              AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                              AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                              AND status = 1;
                        END LOOP;

                        CLOSE cur;
                    END;
        ");

            // ---------------- KPI: Investigation of First-Aid/Medical Case ----------------
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_investigation_first_aid_case;");

            // Rates each active site_kpis row by how many distinct active incidents at the site
            // have an active investigation in the first-aid category. The category must also be
            // enabled for that site through an active
            // incident_management_investigation_category_sites row. COUNT(DISTINCT i.id) stops
            // several investigations or site-link rows from counting the same incident twice. The
            // direction of the scale comes from the config row. If rating_0 > rating_5 the
            // thresholds fall: a count at or above rating_0 gives 0, and each lower band earns
            // more. For example, with 10, 8, 6, 4, 2, 0 a count of 5 is first caught by >= 4,
            // which gives 3. Otherwise the thresholds rise and act as upper bounds. For example,
            // with 0, 2, 4, 6, 8, 10 a count of 5 is first caught by <= 6, which gives 3, and a
            // count above rating_4 gives 5. If the category or config lookup finds no row, NOT
            // FOUND sets done, which is cleared again before the cursor opens.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_investigation_first_aid_case(
                                IN in_org_id INT,
                                IN in_plant_kpi_master_lookup_id INT,
                                IN in_plant_kpi_master_config_id INT,
                                IN in_category_id INT
                            )
                            BEGIN
                                DECLARE done INT DEFAULT 0;
                                DECLARE temp_site_id INT;
                                DECLARE temp_id INT;
                                DECLARE temp_start_date DATETIME;
                                DECLARE temp_end_date DATETIME;
                                DECLARE total_investigated_incidents INT DEFAULT 0;
                                DECLARE first_aid_cat_id INT DEFAULT 0;
                                DECLARE rating_0 INT DEFAULT 0;
                                DECLARE rating_1 INT DEFAULT 0;
                                DECLARE rating_2 INT DEFAULT 0;
                                DECLARE rating_3 INT DEFAULT 0;
                                DECLARE rating_4 INT DEFAULT 0;
                                DECLARE rating_5 INT DEFAULT 0;
                                DECLARE achieved_rating INT DEFAULT 0;

                                DECLARE cur CURSOR FOR
                                    SELECT id, site_id, start_date, end_date
                                    FROM site_kpis
                                    WHERE organisation_id = in_org_id
                                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- get investigation category id
                                SELECT ic.id
                                INTO first_aid_cat_id
                                FROM incident_management_investigation_category ic
                                WHERE ic.category_name = 'First-Aid Safety Incident Investigation Report'
                                  AND ic.organisation_id = in_org_id
                                  AND ic.status = 1
                                LIMIT 1;

                                -- fetch rating thresholds from plant_kpi_master_config
                                SELECT c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
                                INTO rating_0, rating_1, rating_2, rating_3, rating_4, rating_5
                                FROM plant_kpi_master_config c
                                WHERE c.id = in_plant_kpi_master_config_id
                                  AND c.status = 1
                                LIMIT 1;

                                SET done = 0;

                                OPEN cur;

                                site_loop: LOOP
                                    FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
                                    IF done THEN
                                        LEAVE site_loop;
                                    END IF;

                                    -- count distinct incidents that have investigations of this category for this site
                                    SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                                    INTO total_investigated_incidents
                                    FROM incident_management_incidents i
                                    JOIN incident_management_investigation inv ON inv.incident_id = i.id
                                    JOIN incident_management_investigation_category_sites ics ON ics.category_id = inv.investigation_category_id
                                    WHERE i.organisation_id = in_org_id
                                      AND i.site_id = temp_site_id
                                      AND inv.investigation_category_id = first_aid_cat_id
                                      AND ics.site_id = temp_site_id
                                      AND i.status = 1
                                      AND inv.status = 1
                                      AND ics.status = 1
                                      AND i.created_on BETWEEN 
                                          CONCAT(DATE(temp_start_date), ' 00:00:00')
                                          AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- compute achieved_rating using rating_0..rating_5 (0..5)
                                    IF rating_0 > rating_5 THEN
                                        -- DESCENDING ORDER
                                        IF total_investigated_incidents >= rating_0 THEN
                                            SET achieved_rating = 0;
                                        ELSEIF total_investigated_incidents >= rating_1 THEN
                                            SET achieved_rating = 1;
                                        ELSEIF total_investigated_incidents >= rating_2 THEN
                                            SET achieved_rating = 2;
                                        ELSEIF total_investigated_incidents >= rating_3 THEN
                                            SET achieved_rating = 3;
                                        ELSEIF total_investigated_incidents >= rating_4 THEN
                                            SET achieved_rating = 4;
                                        ELSE
                                            SET achieved_rating = 5;
                                        END IF;

                                    ELSE
                                        -- ASCENDING ORDER (default existing behavior)
                                        IF total_investigated_incidents <= rating_0 THEN
                                            SET achieved_rating = 0;
                                        ELSEIF total_investigated_incidents <= rating_1 THEN
                                            SET achieved_rating = 1;
                                        ELSEIF total_investigated_incidents <= rating_2 THEN
                                            SET achieved_rating = 2;
                                        ELSEIF total_investigated_incidents <= rating_3 THEN
                                            SET achieved_rating = 3;
                                        ELSEIF total_investigated_incidents <= rating_4 THEN
                                            SET achieved_rating = 4;
                                        ELSE
                                            SET achieved_rating = 5;
                                        END IF;
                                    END IF;


                                    -- update site_kpis
                                    UPDATE site_kpis
                                    SET achieved_number = total_investigated_incidents,
                                        achieved_rating = achieved_rating
                                    WHERE id = temp_id
                                      AND site_id = temp_site_id
                                      AND organisation_id = in_org_id
                                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                                      AND status = 1;
                                END LOOP;

                                CLOSE cur;
                            END;
        ");

            // ---------------- KPI: Task completion (HOD/Manager) by Department ----------------
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks_hod_department;");

            // A user_kpis row whose user has no active role with a lowercased name starting with
            // hod is skipped by ITERATE and keeps its old values. Otherwise both counts take
            // distinct tasks that have an active assignee sharing an active department with the
            // KPI user, are at a site listed for that user in incident_sites, and were created
            // between the stored dates. The closed count also requires the 'Closed' status id. For
            // unit 'Percentage', 3 closed out of 8 gives ROUND(37.5) = 38. With 50 expected, that
            // gives 38 / 50 * 5 = 3.8 before storage, capped at 5.
            Execute.Sql(@" CREATE PROCEDURE sp_employeekpi_tasks_hod_department(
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

                                DECLARE closed_tasks INT DEFAULT 0;
                                DECLARE total_tasks INT DEFAULT 0;
                                DECLARE closed_status_id INT;
                                DECLARE achieved_value INT DEFAULT 0;
                                DECLARE unit_val VARCHAR(32);
                                DECLARE is_hod INT DEFAULT 0;

                                DECLARE cur CURSOR FOR 
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                      AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                      AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

                                SELECT id
                                INTO closed_status_id
                                FROM task_statuses
                                WHERE name = 'Closed'
                                  AND organisation_id = in_org_id
                                LIMIT 1;

                                SET done = FALSE;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;

                                    IF done THEN 
                                        LEAVE user_loop; 
                                    END IF;

                                    SELECT IFNULL(COUNT(*), 0)
                                    INTO is_hod
                                    FROM user_acm_role uar
                                    JOIN acm_roles ar ON ar.id = uar.acm_role_id
                                    WHERE uar.user_id = temp_user_id
                                      AND uar.org_id = in_org_id
                                      AND LOWER(ar.name) LIKE 'hod%'
                                      AND ar.status = 1;

                                    IF is_hod = 0 THEN 
                                        ITERATE user_loop;
                                    END IF;

                                    -- CLOSED TASKS COUNT (with site_id filter)
                                    SELECT IFNULL(COUNT(DISTINCT t.id), 0)
                                    INTO closed_tasks
                                    FROM tasks t
                                    JOIN task_assignees ta ON ta.task_id = t.id
                                    WHERE 
                                        t.organisation_id = in_org_id
                                        AND t.status = 1
                                        AND ta.status = 1
                                        AND t.task_status = closed_status_id
                                        AND ta.user_id IN (
                                            SELECT DISTINCT ud2.user_id
                                            FROM user_departments ud2
                                            WHERE ud2.department_id IN (
                                                SELECT ud.department_id
                                                FROM user_departments ud
                                                WHERE ud.user_id = temp_user_id
                                                  AND ud.status = 1
                                            )
                                            AND ud2.status = 1
                                        )
                                        AND t.site_id IN (
                                            SELECT incident_location_id 
                                            FROM incident_sites 
                                            WHERE user_id = temp_user_id
                                        )
                                        AND t.created_on BETWEEN temp_start_date AND temp_end_date;

                                    -- TOTAL TASKS COUNT (with site_id filter)
                                    SELECT IFNULL(COUNT(DISTINCT t.id), 0)
                                    INTO total_tasks
                                    FROM tasks t
                                    JOIN task_assignees ta ON ta.task_id = t.id
                                    WHERE 
                                        t.organisation_id = in_org_id
                                        AND t.status = 1
                                        AND ta.status = 1
                                        AND ta.user_id IN (
                                            SELECT DISTINCT ud2.user_id
                                            FROM user_departments ud2
                                            WHERE ud2.department_id IN (
                                                SELECT ud.department_id
                                                FROM user_departments ud
                                                WHERE ud.user_id = temp_user_id
                                                  AND ud.status = 1
                                            )
                                            AND ud2.status = 1
                                        )
                                        AND t.site_id IN (
                                            SELECT incident_location_id 
                                            FROM incident_sites 
                                            WHERE user_id = temp_user_id
                                        )
                                        AND t.created_on BETWEEN temp_start_date AND temp_end_date;

                                    SELECT unit
                                    INTO unit_val
                                    FROM user_kpi_master_lookup
                                    WHERE id = in_user_kpi_master_lookup_id
                                    LIMIT 1;

                                    IF unit_val = 'Percentage' THEN
                                        IF total_tasks > 0 THEN
                                            SET achieved_value = ROUND((closed_tasks * 100.0) / total_tasks);
                                        ELSE
                                            SET achieved_value = 0;
                                        END IF;
                                    ELSE
                                        SET achieved_value = closed_tasks;
                                    END IF;

                                    UPDATE user_kpis
                                    SET 
                                        achieved_number = achieved_value,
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
                            END;
        ");

            // ---------------- KPI: Incidents in Fire and Others ----------------
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_fire_accident;");

            // Counts active incidents in the 'Fire and others' category whose department is one of
            // the KPI user's active departments. The incident site must also be listed for the
            // user in incident_sites. The window uses the stored start_date and end_date times as
            // they are, not whole days. The rating is the count against expected_numbers times 5,
            // capped at 5. For example, 3 incidents with 5 expected gives 3 / 5 * 5 = 3, and 0 or
            // NULL expected gives 0. If the category lookup finds no row, done is cleared again
            // before the cursor opens, so every count is 0.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_fire_accident(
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
                                DECLARE fire_category_id INT;

                                DECLARE cur CURSOR FOR 
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                      AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                      AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- Get Fire and Others category ID
                                SELECT id
                                INTO fire_category_id
                                FROM incident_management_incident_categories
                                WHERE category_name = 'Fire and others'
                                  AND organisation_id = in_org_id
                                  AND status = 1
                                LIMIT 1;

                                SET done = 0;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;

                                    IF done THEN 
                                        LEAVE user_loop;
                                    END IF;

                                    -- Count incidents (includes department filter + site access filter)
                                    SELECT COUNT(*)
                                    INTO total_incidents
                                    FROM incident_management_incidents i
                                    WHERE 
                                        i.organisation_id = in_org_id
                                        AND i.status = 1
                                        AND i.category_id = fire_category_id
                                        AND i.department_id IN (
                                            SELECT department_id
                                            FROM user_departments
                                            WHERE user_id = temp_user_id
                                              AND organisation_id = in_org_id
                                              AND status = 1
                                        )
                                        AND i.site_id IN (
                                            SELECT incident_location_id
                                            FROM incident_sites
                                            WHERE user_id = temp_user_id
                                        )
                                        AND i.created_on BETWEEN temp_start_date AND temp_end_date;

                                    -- Update KPI values
                                    UPDATE user_kpis
                                    SET 
                                        achieved_number = total_incidents,
                                        achieved_rating = CASE
                                            WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0
                                                THEN 0
                                            ELSE LEAST(5, (total_incidents / temp_expected_numbers) * 5)
                                        END
                                    WHERE 
                                        id = temp_id
                                        AND user_id = temp_user_id
                                        AND organisation_id = in_org_id
                                        AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                        AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                        AND status = 1;

                                END LOOP;

                                CLOSE cur;
                            END;
        ");

            // ---------------- KPI: Hospitalisation / Injury ----------------
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_category123;");

            // For each active user_kpis row, counts distinct active incidents created by the KPI
            // user at a site listed for them in incident_sites. Each incident must have an active
            // investigation in the 'Injury - Hospitalization Investigation Report' category and
            // fall within whole days from start_date to end_date. DISTINCT stops an incident with
            // several such investigations from counting more than once. The rating is count /
            // expected_numbers * 5, capped at 5. For example, 2 incidents with 4 expected give 2.5
            // before storage, and 0 or NULL expected gives 0. done is not cleared after the
            // category lookup. So if no category row is found, the first FETCH ends the loop and
            // no row is updated.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_category123(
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
                                DECLARE hosp_injury_cat_id INT;

                                DECLARE cur CURSOR FOR
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                      AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                      AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- Get Investigation Category ID
                                SELECT ic.id
                                INTO hosp_injury_cat_id
                                FROM incident_management_investigation_category ic
                                WHERE ic.category_name = 'Injury - Hospitalization Investigation Report'
                                  AND ic.organisation_id = in_org_id
                                  AND ic.status = 1
                                LIMIT 1;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date;

                                    IF done THEN
                                        LEAVE user_loop;
                                    END IF;

                                    -- Count incidents using Investigation table
                                    SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                                    INTO total_incidents
                                    FROM incident_management_incidents i
                                    JOIN incident_management_investigation inv 
                                        ON inv.incident_id = i.id
                                    WHERE 
                                        i.created_by = temp_user_id
                                        AND i.organisation_id = in_org_id
                                        AND i.status = 1
                                        AND inv.status = 1
                                        AND inv.investigation_category_id = hosp_injury_cat_id
                                        AND i.site_id IN (
                                            SELECT incident_location_id
                                            FROM incident_sites
                                            WHERE user_id = temp_user_id
                                        )
                                        AND i.created_on BETWEEN 
                                            CONCAT(DATE(temp_start_date), ' 00:00:00') AND 
                                            CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- Update KPIs
                                    UPDATE user_kpis
                                    SET 
                                        achieved_number = total_incidents,
                                        achieved_rating = CASE 
                                            WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0
                                                THEN 0
                                            ELSE LEAST(5, (total_incidents / temp_expected_numbers) * 5)
                                        END
                                    WHERE 
                                        id = temp_id
                                        AND user_id = temp_user_id
                                        AND organisation_id = in_org_id
                                        AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                        AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                        AND status = 1;

                                END LOOP;

                                CLOSE cur;
                            END;
    ");
        }

        /// <summary>
        /// Rolls back by recreating four procedures in their earlier forms. In those forms HOD
        /// roles match only the exact name 'HOD', the two employee procedures have no
        /// incident_sites site filter, and the first-aid rating uses only the rising thresholds.
        /// sp_employeekpi_incidents_category123 is neither dropped nor recreated here, so after
        /// rollback it keeps the body Up created. As in Up, each DROP must run before its CREATE.
        /// </summary>
        public override void Down()
        {
            // ROLLBACK: HOD Safety Walkthrough — original version (with HOD name mapping)
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_safety_walkthrough_by_hod;");
            // Differs from Up in two ways. First, only users with an active role named exactly
            // 'HOD' count, so a user whose only role is 'Hod Production' adds to the count under
            // Up but not here. Second, the category lookup is a plain SELECT ... INTO, not a
            // scalar subquery. If no 'Safety Walkthrough' category exists, NOT FOUND sets done = 1
            // before the cursor opens, and the first FETCH ends the loop with no site_kpis row
            // updated. Up instead falls back to -1 and writes a count of 0 to each row. Threshold
            // handling is unchanged.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_safety_walkthrough_by_hod(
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

                        DECLARE hod_safetywalk_count INT DEFAULT 0;
                        DECLARE total_rating INT DEFAULT 0;

                        DECLARE r0 INT DEFAULT 0;
                        DECLARE r1 INT DEFAULT 0;
                        DECLARE r2 INT DEFAULT 0;
                        DECLARE r3 INT DEFAULT 0;
                        DECLARE r4 INT DEFAULT 0;
                        DECLARE r5 INT DEFAULT 0;

                        DECLARE safety_walk_category_id INT DEFAULT NULL;

                        DECLARE cur CURSOR FOR
                            SELECT id, site_id, start_date, end_date
                            FROM site_kpis
                            WHERE organisation_id = in_org_id
                              AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                              AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                              AND status = 1;

                        DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                        -- Get rating thresholds
                        SELECT c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
                        INTO r0, r1, r2, r3, r4, r5
                        FROM plant_kpi_master_config c
                        WHERE c.id = in_plant_kpi_master_config_id
                          AND c.status = 1
                        LIMIT 1;

                        -- Get 'Safety Walkthrough' category id
                        SELECT id INTO safety_walk_category_id
                        FROM task_categories
                        WHERE name = 'Safety Walkthrough' AND organisation_id = in_org_id
                        LIMIT 1;

                        IF safety_walk_category_id IS NULL THEN
                            SET safety_walk_category_id = -1;
                        END IF;

                        OPEN cur;

                        site_loop: LOOP
                            FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
                            IF done = 1 THEN
                                LEAVE site_loop;
                            END IF;

                            -- Count Safety Walkthrough tasks created by HODs
                            SELECT IFNULL(COUNT(*), 0)
                            INTO hod_safetywalk_count
                            FROM tasks t
                            WHERE t.organisation_id = in_org_id
                              AND t.site_id = temp_site_id
                              AND t.category_id = safety_walk_category_id
                              AND t.status = 1
                              AND t.created_on BETWEEN 
                                  CONCAT(DATE(temp_start_date), ' 00:00:00') 
                                  AND CONCAT(DATE(temp_end_date), ' 23:59:59')
                              AND t.created_by IN (
                                  SELECT uar.user_id
                                  FROM user_acm_role uar
                                  JOIN acm_roles r ON r.id = uar.acm_role_id
                                  WHERE uar.org_id = in_org_id
                                    AND r.name = 'HOD'
                                    AND r.status = 1
                              );

                            -- Determine rating based on thresholds
                            SET total_rating = CASE
                                WHEN hod_safetywalk_count >= r5 THEN 5
                                WHEN hod_safetywalk_count >= r4 THEN 4
                                WHEN hod_safetywalk_count >= r3 THEN 3
                                WHEN hod_safetywalk_count >= r2 THEN 2
                                WHEN hod_safetywalk_count >= r1 THEN 1
                                ELSE 0
                            END;

                            -- Update site_kpis record
                            UPDATE site_kpis
                            SET achieved_number = hod_safetywalk_count,
                                achieved_rating = total_rating
                            WHERE id = temp_id
                              AND site_id = temp_site_id
                              AND organisation_id = in_org_id
                              AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                              AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                              AND status = 1;
                        END LOOP;

                        CLOSE cur;
                    END;
        ");

            // ROLLBACK: Investigation of First-Aid Case — Original Version
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_investigation_first_aid_case;");
            // Counts incidents exactly as Up does but has only the rising-threshold branch,
            // whatever the order of the config values. With thresholds 10, 8, 6, 4, 2, 0 and a
            // count of 5, the first test 5 <= 10 gives rating 0, where Up's falling branch gives
            // 3. done is not cleared after the lookups. If either the category or the config row
            // is missing, done is already 1 when the cursor opens, the first FETCH ends the loop,
            // and no row is updated.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_investigation_first_aid_case(
                                IN in_org_id INT,
                                IN in_plant_kpi_master_lookup_id INT,
                                IN in_plant_kpi_master_config_id INT,
                                IN in_category_id INT
                            )
                            BEGIN
                                DECLARE done INT DEFAULT 0;
                                DECLARE temp_site_id INT;
                                DECLARE temp_id INT;
                                DECLARE temp_start_date DATETIME;
                                DECLARE temp_end_date DATETIME;
                                DECLARE total_investigated_incidents INT DEFAULT 0;
                                DECLARE first_aid_cat_id INT DEFAULT 0;
                                DECLARE rating_0 INT DEFAULT 0;
                                DECLARE rating_1 INT DEFAULT 0;
                                DECLARE rating_2 INT DEFAULT 0;
                                DECLARE rating_3 INT DEFAULT 0;
                                DECLARE rating_4 INT DEFAULT 0;
                                DECLARE rating_5 INT DEFAULT 0;
                                DECLARE achieved_rating INT DEFAULT 0;

                                DECLARE cur CURSOR FOR
                                    SELECT id, site_id, start_date, end_date
                                    FROM site_kpis
                                    WHERE organisation_id = in_org_id
                                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- get investigation category id
                                SELECT ic.id
                                INTO first_aid_cat_id
                                FROM incident_management_investigation_category ic
                                WHERE ic.category_name = 'First-Aid Safety Incident Investigation Report'
                                  AND ic.organisation_id = in_org_id
                                  AND ic.status = 1
                                LIMIT 1;

                                -- fetch rating thresholds from plant_kpi_master_config
                                SELECT c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
                                INTO rating_0, rating_1, rating_2, rating_3, rating_4, rating_5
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

                                    -- count distinct incidents that have investigations of this category for this site
                                    SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                                    INTO total_investigated_incidents
                                    FROM incident_management_incidents i
                                    JOIN incident_management_investigation inv ON inv.incident_id = i.id
                                    JOIN incident_management_investigation_category_sites ics ON ics.category_id = inv.investigation_category_id
                                    WHERE i.organisation_id = in_org_id
                                      AND i.site_id = temp_site_id
                                      AND inv.investigation_category_id = first_aid_cat_id
                                      AND ics.site_id = temp_site_id
                                      AND i.status = 1
                                      AND inv.status = 1
                                      AND ics.status = 1
                                      AND i.created_on BETWEEN 
                                          CONCAT(DATE(temp_start_date), ' 00:00:00')
                                          AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- compute achieved_rating using rating_0..rating_5 (0..5)
                                    IF total_investigated_incidents <= rating_0 THEN
                                        SET achieved_rating = 0;
                                    ELSEIF total_investigated_incidents <= rating_1 THEN
                                        SET achieved_rating = 1;
                                    ELSEIF total_investigated_incidents <= rating_2 THEN
                                        SET achieved_rating = 2;
                                    ELSEIF total_investigated_incidents <= rating_3 THEN
                                        SET achieved_rating = 3;
                                    ELSEIF total_investigated_incidents <= rating_4 THEN
                                        SET achieved_rating = 4;
                                    ELSE
                                        SET achieved_rating = 5;
                                    END IF;

                                    -- update site_kpis
                                    UPDATE site_kpis
                                    SET achieved_number = total_investigated_incidents,
                                        achieved_rating = achieved_rating
                                    WHERE id = temp_id
                                      AND site_id = temp_site_id
                                      AND organisation_id = in_org_id
                                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                                      AND status = 1;
                                END LOOP;

                                CLOSE cur;
                            END;
        ");

            // ROLLBACK: sp_employeekpi_tasks_hod_department — backup version
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_tasks_hod_department;");
            // Runs the same steps as the Up version, written on one line, with two differences in
            // what it counts. A user counts as HOD only with an active role named exactly 'HOD',
            // so 'Hod Production' alone makes the row skipped. Neither task count filters
            // t.site_id through incident_sites, so tasks at every site of the organisation are
            // included. For example, a department peer's closed task at a site not listed for the
            // KPI user counts here but not under Up. The 'Closed' lookup, clearing done
            // afterwards, the Percentage conversion and the rating capped at 5 all match Up.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_tasks_hod_department(IN in_org_id INT, IN in_user_kpi_master_lookup_id INT, IN in_category_id INT, IN in_user_kpi_master_config_id INT) BEGIN DECLARE done INT DEFAULT FALSE; DECLARE temp_id INT; DECLARE temp_user_id INT; DECLARE temp_expected_numbers INT; DECLARE temp_start_date DATETIME; DECLARE temp_end_date DATETIME; DECLARE closed_tasks INT DEFAULT 0; DECLARE total_tasks INT DEFAULT 0; DECLARE closed_status_id INT; DECLARE achieved_value INT DEFAULT 0; DECLARE unit_val VARCHAR(32); DECLARE is_hod INT DEFAULT 0; DECLARE cur CURSOR FOR SELECT id, user_id, expected_numbers, start_date, end_date FROM user_kpis WHERE organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE; SELECT id INTO closed_status_id FROM task_statuses WHERE name = 'Closed' AND organisation_id = in_org_id LIMIT 1; SET done = FALSE; OPEN cur; user_loop: LOOP FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date; IF done THEN LEAVE user_loop; END IF; SELECT COUNT(*) INTO is_hod FROM user_acm_role uar JOIN acm_roles ar ON ar.id = uar.acm_role_id WHERE uar.user_id = temp_user_id AND uar.org_id = in_org_id AND ar.name = 'HOD' AND ar.status = 1; IF is_hod = 0 THEN ITERATE user_loop; END IF; SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO closed_tasks FROM tasks t JOIN task_assignees ta ON ta.task_id = t.id WHERE t.organisation_id = in_org_id AND t.status = 1 AND ta.status = 1 AND t.task_status = closed_status_id AND ta.user_id IN (SELECT DISTINCT ud2.user_id FROM user_departments ud2 WHERE ud2.department_id IN (SELECT ud.department_id FROM user_departments ud WHERE ud.user_id = temp_user_id AND ud.status = 1) AND ud2.status = 1) AND t.created_on BETWEEN temp_start_date AND temp_end_date; SELECT IFNULL(COUNT(DISTINCT t.id), 0) INTO total_tasks FROM tasks t JOIN task_assignees ta ON ta.task_id = t.id WHERE t.organisation_id = in_org_id AND t.status = 1 AND ta.status = 1 AND ta.user_id IN (SELECT DISTINCT ud2.user_id FROM user_departments ud2 WHERE ud2.department_id IN (SELECT ud.department_id FROM user_departments ud WHERE ud.user_id = temp_user_id AND ud.status = 1) AND ud2.status = 1) AND t.created_on BETWEEN temp_start_date AND temp_end_date; SELECT unit INTO unit_val FROM user_kpi_master_lookup WHERE id = in_user_kpi_master_lookup_id LIMIT 1; IF unit_val = 'Percentage' THEN IF total_tasks > 0 THEN SET achieved_value = ROUND((closed_tasks * 100.0) / total_tasks); ELSE SET achieved_value = 0; END IF; ELSE SET achieved_value = closed_tasks; END IF; UPDATE user_kpis SET achieved_number = achieved_value, achieved_rating = CASE WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 THEN 0 ELSE LEAST((achieved_value / temp_expected_numbers) * 5, 5) END WHERE user_id = temp_user_id AND organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND id = temp_id AND status = 1; END LOOP; CLOSE cur; END;");

            // ROLLBACK: sp_employeekpi_incidents_fire_accident — backup version
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_employeekpi_incidents_fire_accident;");
            // Matches the Up version except that incidents are not limited to sites listed for the
            // user in incident_sites. Any active 'Fire and others' incident in one of the user's
            // active departments, created between the stored start_date and end_date, counts. For
            // example, 2 such incidents at a listed site and 1 at an unlisted site give 3 here and
            // 2 under Up. With 5 expected, the ratings before storage are 3 and 2. done is cleared
            // after the category lookup, so a missing category leaves fire_category_id NULL and
            // every count 0; the loop still runs.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_fire_accident(IN in_org_id INT, IN in_user_kpi_master_lookup_id INT, IN in_category_id INT, IN in_user_kpi_master_config_id INT) BEGIN DECLARE done INT DEFAULT 0; DECLARE temp_id INT; DECLARE temp_user_id INT; DECLARE temp_expected_numbers INT; DECLARE temp_start_date DATETIME; DECLARE temp_end_date DATETIME; DECLARE total_incidents INT; DECLARE fire_category_id INT; DECLARE cur CURSOR FOR SELECT id, user_id, expected_numbers, start_date, end_date FROM user_kpis WHERE organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1; SELECT id INTO fire_category_id FROM incident_management_incident_categories WHERE category_name = 'Fire and others' AND organisation_id = in_org_id AND status = 1 LIMIT 1; SET done = 0; OPEN cur; user_loop: LOOP FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, temp_start_date, temp_end_date; IF done THEN LEAVE user_loop; END IF; SELECT COUNT(*) INTO total_incidents FROM incident_management_incidents i WHERE i.organisation_id = in_org_id AND i.status = 1 AND i.category_id = fire_category_id AND i.department_id IN (SELECT department_id FROM user_departments WHERE user_id = temp_user_id AND organisation_id = in_org_id AND status = 1) AND i.created_on BETWEEN temp_start_date AND temp_end_date; UPDATE user_kpis SET achieved_number = total_incidents, achieved_rating = CASE WHEN temp_expected_numbers IS NULL OR temp_expected_numbers = 0 THEN 0 ELSE LEAST(5, (total_incidents / temp_expected_numbers) * 5) END WHERE id = temp_id AND user_id = temp_user_id AND organisation_id = in_org_id AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id AND user_kpi_master_config_id = in_user_kpi_master_config_id AND status = 1; END LOOP; CLOSE cur; END;");
        }
    }
}
