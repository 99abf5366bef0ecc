/*
 * Sets status 0 on plant KPI lookup rows with six listed descriptions, renames one more, and
 * installs five MySQL stored procedures that score plant KPIs per site. Each procedure takes an
 * organisation, a KPI lookup id and a config id. It reads the config's rating thresholds once,
 * then walks the active site_kpis rows for that combination with a cursor. For each row it counts
 * matching records inside the row's start and end days, turns the count into a rating from 0 to 5,
 * and writes both numbers back into that row. The procedures share no state and can be called in
 * any order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_29
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number and records each applied
    /// one, so this runs before AddUserSourceColumn, whose number is larger; changing the value
    /// after it has run makes the runner treat it as a new, unapplied migration.
    /// </summary>
    [Migration(251111122500)]
    public class AddPlantKpiStoredProcedures : Migration
    {
        /// <summary>
        /// Up runs in a fixed order: the two lookup updates sit between turning safe-update mode
        /// off and on again, and each procedure is dropped just before it is created. None of the
        /// procedures reads plant_kpi_master_lookup, so the data changes and the procedure
        /// definitions do not depend on each other's order.
        /// </summary>
        public override void Up()
        {
            // Safe-update mode makes MySQL reject an UPDATE whose WHERE clause does not filter on
            // a key column, as can happen with the description filters below, so it is turned off
            // for the session first.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Sets status 0 on every lookup row whose description equals one of the six strings
            // exactly, as judged by the column's collation; rows are kept, only their status
            // changes. A description spelled differently stays active, and rows already at 0 are
            // set to 0 again, so a second run changes nothing further.
            Execute.Sql(@"
            UPDATE plant_kpi_master_lookup
            SET status = 0
            WHERE description IN (
                'Action Tracker - External audit action closure with in Due Date',
                'Action Tracker - Other Actions Closure',
                'Action Tracker - Safety Alert Closure with in Due Date',
                'Safety Walkthrough Conducted - 4 Times & Action Entered',
                'Near Misses Reported',
                'No.of Unique On roll People Reported Safety Alert'
            );
        ");

            // Only rows still holding the old text match, so after the first run the statement
            // updates nothing and repeating it has no effect.
            Execute.Sql(@"
            UPDATE plant_kpi_master_lookup
            SET description = 'Safety Alert Raised'
            WHERE description = 'No. of Safety Alert Reported';
        ");

            // Restores the session setting before the procedure definitions, so later statements
            // on the same connection run with safe updates again.
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");

            // Dropping with IF EXISTS first lets CREATE succeed whether or not the procedure
            // already exists. All five procedures share one loop shape: a cursor over active
            // site_kpis rows matching organisation, lookup id and config id, ended by a CONTINUE
            // handler that sets done on NOT FOUND. A SELECT ... INTO that finds no row also raises
            // NOT FOUND and so also sets done; that is why done is set back to 0 right before
            // OPEN, otherwise a missing threshold or status row would make the loop leave at its
            // first check and update no row.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_action_tracker_closure;");
            // For each active site_kpis row, counts active tasks at the site created within the
            // row's whole days, and how many of those carry the organisation's 'Closed' task
            // status. It then rates the closed percentage, rounded to an integer, against the
            // thresholds from highest to lowest. Example: 7 closed of 9 gives 77.78, rounded to
            // 78; with rating_5 = 90 and rating_4 = 75 the row gets rating 4 and achieved_number
            // 7, the closed count and not the percentage. With no tasks the percentage is 0. A
            // missing 'Closed' status becomes -1, so the filter compares against a number and not
            // NULL.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_action_tracker_closure(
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

                                DECLARE total_tasks INT DEFAULT 0;
                                DECLARE closed_tasks INT DEFAULT 0;
                                DECLARE total_rating INT DEFAULT 0;

                                DECLARE r0 INT DEFAULT 0;
                                DECLARE r1 INT DEFAULT 0;
                                DECLARE r2 INT DEFAULT 0;
                                DECLARE r3 INT DEFAULT 0;
                                DECLARE r4 INT DEFAULT 0;
                                DECLARE r5 INT DEFAULT 0;

                                DECLARE closed_status_id INT DEFAULT NULL;
                                DECLARE pct_closed DOUBLE DEFAULT 0.0;
                                DECLARE pct_closed_int INT DEFAULT 0;

                                DECLARE cur CURSOR FOR
                                    SELECT id, site_id, start_date, end_date
                                    FROM site_kpis
                                    WHERE organisation_id = in_org_id
                                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- Fetch rating thresholds (r0–r5)
                                SELECT c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
                                INTO r0, r1, r2, r3, r4, r5
                                FROM plant_kpi_master_config c
                                WHERE c.id = in_plant_kpi_master_config_id
                                  AND c.status = 1
                                LIMIT 1;

                                -- Get Closed status id
                                SELECT id INTO closed_status_id
                                FROM task_statuses
                                WHERE name = 'Closed' AND organisation_id = in_org_id
                                LIMIT 1;

                                IF closed_status_id IS NULL THEN
                                    SET closed_status_id = -1;
                                END IF;

                                SET done = 0;
                                OPEN cur;

                                site_loop: LOOP
                                    FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
                                    IF done = 1 THEN
                                        LEAVE site_loop;
                                    END IF;

                                    -- Count total tasks
                                    SELECT IFNULL(COUNT(*), 0)
                                    INTO total_tasks
                                    FROM tasks t
                                    WHERE t.organisation_id = in_org_id
                                      AND t.site_id = temp_site_id
                                      AND t.status = 1
                                      AND t.created_on BETWEEN 
                                          CONCAT(DATE(temp_start_date), ' 00:00:00') 
                                          AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- Count closed tasks
                                    SELECT IFNULL(COUNT(*), 0)
                                    INTO closed_tasks
                                    FROM tasks t
                                    WHERE t.organisation_id = in_org_id
                                      AND t.site_id = temp_site_id
                                      AND t.status = 1
                                      AND t.task_status = closed_status_id
                                      AND t.created_on BETWEEN 
                                          CONCAT(DATE(temp_start_date), ' 00:00:00') 
                                          AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- Calculate closure percentage
                                    IF total_tasks = 0 THEN
                                        SET pct_closed = 0;
                                    ELSE
                                        SET pct_closed = (closed_tasks * 100.0) / total_tasks;
                                    END IF;

                                    SET pct_closed_int = ROUND(pct_closed);

                                    -- Determine rating
                                    SET total_rating = CASE
                                        WHEN pct_closed_int >= r5 THEN 5
                                        WHEN pct_closed_int >= r4 THEN 4
                                        WHEN pct_closed_int >= r3 THEN 3
                                        WHEN pct_closed_int >= r2 THEN 2
                                        WHEN pct_closed_int >= r1 THEN 1
                                        ELSE 0
                                    END;

                                    -- Update site_kpis record
                                    UPDATE site_kpis
                                    SET achieved_number = closed_tasks,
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

            // Dropped first for the same reason as above. Every procedure here builds its window
            // from dates only, CONCAT(DATE(start_date), ' 00:00:00') to CONCAT(DATE(end_date), '
            // 23:59:59'), so a row starting in the afternoon still counts records from midnight
            // that day, and its last day is counted through its final second. Thresholds come from
            // the config row only when its status is 1. If there is none, the action tracker and
            // walkthrough thresholds stay at their declared 0, so every row rates 5, because any
            // count or percentage is at least 0.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_safety_walkthrough_by_hod;");
            // For each active site_kpis row, counts active tasks at the site in the organisation's
            // 'Safety Walkthrough' category created within the row's whole days. It keeps only
            // tasks whose creator holds an active role named 'HOD' in the same organisation
            // through user_acm_role. Higher counts give higher ratings: with rating_5 = 4 and
            // rating_4 = 3, a site with 3 such tasks gets rating 4 and achieved_number 3. A
            // missing category becomes -1, so the category filter compares against a number and
            // not NULL.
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

                        SET done = 0;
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

            // Dropped first as above. The rating depends on the config unit. When unit is
            // 'Binary', a count at or above rating_0 gives 0 and a lower count gives 5. Otherwise
            // the count is compared upward with <=, so lower counts give lower ratings. Example
            // with thresholds 0, 1, 2, 3, 4: 0 incidents give 0, 2 give 2, and 6 give 5. With
            // 'Binary' and rating_0 = 1, no incident gives 5, and one or more give 0.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_accidents;");
            // For each active site_kpis row, takes one active incident category with 'Fire'
            // anywhere in its name that is enabled for the site through an active category-site
            // link. It counts the site's active incidents in that category within the row's whole
            // days; if there is no such category, the count is 0. fao_category_id is cleared
            // before each lookup because SELECT ... INTO with no row leaves the variable unchanged
            // and would reuse the previous site's category. done is reset afterwards because that
            // empty lookup also fires the NOT FOUND handler and would end the loop at the next
            // check.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_incident_management_fire_accidents(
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
                                DECLARE r0 INT;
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
                                INTO unit_val, r0, r1, r2, r3, r4, r5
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

                                    -- Get Fire & Others category for this site
                                    SET fao_category_id = NULL;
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
                                    SET done = 0;

                                    -- Null check before counting
                                    IF fao_category_id IS NULL THEN
                                        SET total_incidents = 0;
                                    ELSE
                                        -- Count incidents (normalized datetime range)
                                        SELECT IFNULL(COUNT(*), 0)
                                        INTO total_incidents
                                        FROM incident_management_incidents i
                                        WHERE i.site_id = temp_site_id
                                          AND i.organisation_id = in_org_id
                                          AND i.category_id = fao_category_id
                                          AND i.created_on BETWEEN 
                                              CONCAT(DATE(temp_start_date), ' 00:00:00') 
                                              AND CONCAT(DATE(temp_end_date), ' 23:59:59')
                                          AND i.status = 1;
                                    END IF;

                                    -- Evaluate rating (r0–r5 scale)
                                    IF unit_val = 'Binary' THEN
                                        SET incident_rating = CASE 
                                            WHEN total_incidents >= r0 THEN 0 
                                            ELSE 5 
                                        END;
                                    ELSE
                                        SET incident_rating = CASE
                                            WHEN total_incidents <= r0 THEN 0
                                            WHEN total_incidents <= r1 THEN 1
                                            WHEN total_incidents <= r2 THEN 2
                                            WHEN total_incidents <= r3 THEN 3
                                            WHEN total_incidents <= r4 THEN 4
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
                            END;
        ");

            // Dropped first as above. This procedure and the hospitalization one below follow the
            // same steps and differ only in the investigation category name they look up and the
            // variable that holds its id.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_investigation_first_aid_case;");
            // Resolves the active investigation category named 'First-Aid Safety Incident
            // Investigation Report' once. If it is not found, its id stays at the declared 0, and
            // the NOT FOUND it raises is cleared by the done reset before OPEN. Per site, it
            // counts distinct active incidents created in the row's whole days that have an active
            // investigation of that category, where the category is also enabled for the site by
            // an active category-site row. DISTINCT matters because the joins give one row per
            // investigation and site link: an incident with two such investigations still counts
            // once.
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

            // Dropped first as above. Both investigation procedures rate with <= from rating_0
            // upward: a count not above rating_0 gives 0, each higher band gives one more, and a
            // count above rating_4 gives 5. Example with thresholds 0, 2, 4, 6, 8: 0 incidents
            // give 0, 3 give 2, and 9 give 5.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_injury_hospitalization_case;");
            // Follows the first-aid procedure step for step, keyed on the active investigation
            // category named 'Injury - Hospitalization Investigation Report', and counts distinct
            // incidents at the site that have an active investigation in it. If no active config
            // row is found, the thresholds keep their declared 0, so a count of 0 rates 0 and any
            // higher count rates 5.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_injury_hospitalization_case(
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
                                DECLARE hosp_injury_cat_id INT DEFAULT 0;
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
                                INTO hosp_injury_cat_id
                                FROM incident_management_investigation_category ic
                                WHERE ic.category_name = 'Injury - Hospitalization Investigation Report'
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

                                    SELECT IFNULL(COUNT(DISTINCT i.id),0)
                                    INTO total_investigated_incidents
                                    FROM incident_management_incidents i
                                    JOIN incident_management_investigation inv ON inv.incident_id = i.id
                                    JOIN incident_management_investigation_category_sites ics ON ics.category_id = inv.investigation_category_id
                                    WHERE i.organisation_id = in_org_id
                                      AND i.site_id = temp_site_id
                                      AND inv.investigation_category_id = hosp_injury_cat_id
                                      AND ics.site_id = temp_site_id
                                      AND i.status = 1
                                      AND inv.status = 1
                                      AND ics.status = 1
                                      AND i.created_on BETWEEN 
                                          CONCAT(DATE(temp_start_date), ' 00:00:00')
                                          AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- compute achieved_rating using rating_0..rating_5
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
        }

        /// <summary>
        /// Removes the five procedures in the reverse of their creation order; IF EXISTS lets it
        /// run even if some were never created. The lookup status and description updates made in
        /// Up are left as they are.
        /// </summary>
        public override void Down()
        {
            // No procedure calls another, so these drops succeed in any order.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_injury_hospitalization_case;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_investigation_first_aid_case;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_accidents;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_safety_walkthrough_by_hod;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_action_tracker_closure;");
        }
    }
}
