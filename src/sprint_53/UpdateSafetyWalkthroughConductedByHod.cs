/*
 * Replaces the MySQL stored procedure sp_plantkpi_safety_walkthrough_by_hod. The procedure walks
 * the active site_kpis rows for one organisation, KPI lookup and KPI config. For each row it
 * counts safety walkthroughs recorded at that row's site by users whose role name marks them as
 * HOD, site EHS, EHS head or plant head, then writes the count and a 0 to 5 rating back to the
 * row. Up and Down each drop the procedure and create a complete definition. The two versions
 * share the cursor, threshold lookup, rating and update, and differ only in what counts as one
 * walkthrough.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number. This one therefore runs
    /// after AddStatusTimestampsToTasksTable and before every sprint_54 migration shown, all of
    /// which carry larger numbers.
    /// </summary>
    [Migration(260803123000)]
    public class UpdateSafetyWalkthroughConductedByHod : Migration
    {
        /// <summary>
        /// Installs the version that counts creator-day groups of child tasks. Inside the
        /// procedure, the NOT FOUND continue handler fires when the cursor runs out, and also when
        /// the threshold or category SELECT ... INTO finds no row. In those cases the variables
        /// keep their defaults: a missing config leaves every threshold at 0, and a missing
        /// category leaves NULL, which becomes -1 so the task filter matches nothing and every
        /// count is 0. This is why done is reset to 0 before the cursor opens; otherwise the loop
        /// would exit right after its first fetch without processing any row.
        /// </summary>
        public override void Up()
        {
            // Dropping first lets the following CREATE succeed whether or not an older definition
            // exists, because CREATE PROCEDURE fails on an existing name. IF EXISTS keeps the drop
            // from failing on a database that never had the procedure. The whole procedure is sent
            // as one statement string, so its inner semicolons need no DELIMITER change.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_safety_walkthrough_by_hod;");

            // Each cursor row is counted in several steps. First, take active (status 1) child
            // (is_parent 0) Safety Walkthrough tasks at the row's site. They must be created
            // between 00:00:00 on start_date's day and 23:59:59 on end_date's day, by a user who
            // holds a matching active role in the organisation and is linked to that site in
            // incident_sites. Then group them by creator and calendar day, and count only groups
            // of ten or more. Example: user A with 12 tasks on Monday and 9 on Tuesday, plus user
            // B with 10 on Monday, gives a count of 2.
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
                        SELECT
                            id,
                            site_id,
                            start_date,
                            end_date
                        FROM site_kpis
                        WHERE organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;

                    DECLARE CONTINUE HANDLER
                        FOR NOT FOUND SET done = 1;

                    -- Get rating thresholds
                    SELECT
                        c.rating_0,
                        c.rating_1,
                        c.rating_2,
                        c.rating_3,
                        c.rating_4,
                        c.rating_5
                    INTO
                        r0,
                        r1,
                        r2,
                        r3,
                        r4,
                        r5
                    FROM plant_kpi_master_config c
                    WHERE c.id = in_plant_kpi_master_config_id
                      AND c.status = 1
                    LIMIT 1;

                    -- Get 'Safety Walkthrough' category id
                    SELECT id
                    INTO safety_walk_category_id
                    FROM task_categories
                    WHERE name = 'Safety Walkthrough'
                      AND organisation_id = in_org_id
                    LIMIT 1;

                    IF safety_walk_category_id IS NULL THEN
                        SET safety_walk_category_id = -1;
                    END IF;

                    SET done = 0;

                    OPEN cur;

                    site_loop: LOOP
                        FETCH cur
                        INTO
                            temp_id,
                            temp_site_id,
                            temp_start_date,
                            temp_end_date;

                        IF done = 1 THEN
                            LEAVE site_loop;
                        END IF;

                        -- Count Safety Walkthroughs by aggregating child tasks
                        -- created by the same user on the same day.
                        SELECT IFNULL(COUNT(*), 0)
                        INTO hod_safetywalk_count
                        FROM
                        (
                            SELECT
                                t.created_by,
                                DATE(t.created_on) AS activity_date
                            FROM tasks t
                            WHERE t.organisation_id = in_org_id
                              AND t.site_id = temp_site_id
                              AND t.category_id = safety_walk_category_id
                              AND t.status = 1
                              AND t.is_parent = 0
                              AND t.created_on BETWEEN
                                    CONCAT(DATE(temp_start_date), ' 00:00:00')
                                AND CONCAT(DATE(temp_end_date), ' 23:59:59')
                              AND t.created_by IN
                              (
                                    SELECT uar.user_id
                                    FROM user_acm_role uar
                                    JOIN acm_roles r
                                        ON r.id = uar.acm_role_id
                                    JOIN incident_sites ins
                                        ON ins.incident_location_id = temp_site_id
                                    WHERE uar.org_id = in_org_id
                                      AND (
                                            LOWER(r.name) LIKE 'hod%'
                                         OR LOWER(r.name) LIKE '%site ehs%'
                                         OR LOWER(r.name) LIKE '%ehs head%'
                                         OR LOWER(r.name) LIKE '%plant head%'
                                      )
                                      AND ins.user_id = uar.user_id
                                      AND r.status = 1
                              )
                            GROUP BY
                                t.created_by,
                                DATE(t.created_on)
                            HAVING COUNT(*) >= 10
                        ) grouped_walkthroughs;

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
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;

                    END LOOP;

                    CLOSE cur;
                END;");
        }

        /// <summary>
        /// Restores the version that counts open parent tasks instead of creator-day groups. The
        /// thresholds, the -1 fallback for a missing category, the reset of done and the rating are
        /// the same as in Up. The rating is the highest level whose threshold the count reaches,
        /// checked from r5 down. Example: with r1 to r5 set to 1, 3, 5, 8 and 10, a count of 6
        /// gives 3. When no config row was found, all thresholds are 0 and every site gets 5.
        /// </summary>
        public override void Down()
        {
            // This is the same drop-then-create step as in Up, so rolling back replaces the newer
            // definition instead of failing on the existing name. In both versions, role names are
            // compared in lower case: 'hod' matches only as a prefix, and the other three phrases
            // match anywhere in the name. Both versions write achieved_number and achieved_rating
            // only to the fetched row, matched by id plus the same organisation, lookup, config
            // and status filters the cursor used.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_safety_walkthrough_by_hod;");

            // This version also looks up the organisation's 'Open' task status and falls back to
            // -1 when it is missing, as with the category. It counts individual parent tasks
            // (is_parent 1) that have status 0 and that task_status, within the same day-aligned
            // window and created by the same role holders. For periods whose end_date falls before
            // the fixed cutoff date in the SQL, every such parent counts. For later periods, a
            // parent counts only if at least ten tasks with status 1 name it as their
            // parent_task_id. A parent with 12 such children therefore adds exactly one to the
            // count.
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
                    DECLARE open_status_id INT DEFAULT NULL;

                    DECLARE cur CURSOR FOR
                        SELECT
                            id,
                            site_id,
                            start_date,
                            end_date
                        FROM site_kpis
                        WHERE organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;

                    DECLARE CONTINUE HANDLER
                        FOR NOT FOUND SET done = 1;

                    -- Get rating thresholds
                    SELECT
                        c.rating_0,
                        c.rating_1,
                        c.rating_2,
                        c.rating_3,
                        c.rating_4,
                        c.rating_5
                    INTO
                        r0,
                        r1,
                        r2,
                        r3,
                        r4,
                        r5
                    FROM plant_kpi_master_config c
                    WHERE c.id = in_plant_kpi_master_config_id
                      AND c.status = 1
                    LIMIT 1;

                    -- Get 'Safety Walkthrough' category id
                    SELECT id
                    INTO safety_walk_category_id
                    FROM task_categories
                    WHERE name = 'Safety Walkthrough'
                      AND organisation_id = in_org_id
                    LIMIT 1;

                    IF safety_walk_category_id IS NULL THEN
                        SET safety_walk_category_id = -1;
                    END IF;

                    -- Get Open status id
                    SELECT id
                    INTO open_status_id
                    FROM task_statuses
                    WHERE name = 'Open'
                      AND organisation_id = in_org_id
                    LIMIT 1;

                    IF open_status_id IS NULL THEN
                        SET open_status_id = -1;
                    END IF;

                    SET done = 0;

                    OPEN cur;

                    site_loop: LOOP
                        FETCH cur
                        INTO
                            temp_id,
                            temp_site_id,
                            temp_start_date,
                            temp_end_date;

                        IF done = 1 THEN
                            LEAVE site_loop;
                        END IF;

                        -- Count Safety Walkthrough tasks created by
                        -- HODs / Site EHS / EHS Head / Plant Head
                        SELECT IFNULL(COUNT(*), 0)
                        INTO hod_safetywalk_count
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND t.site_id = temp_site_id
                          AND t.category_id = safety_walk_category_id
                          AND t.status = 0
                          AND t.is_parent = 1
                          AND t.task_status = open_status_id
                          AND t.created_on BETWEEN
                                CONCAT(
                                    DATE(temp_start_date),
                                    ' 00:00:00'
                                )
                                AND CONCAT(
                                    DATE(temp_end_date),
                                    ' 23:59:59'
                                )
                          AND t.created_by IN (
                                SELECT uar.user_id
                                FROM user_acm_role uar
                                JOIN acm_roles r
                                    ON r.id = uar.acm_role_id
                                JOIN incident_sites ins
                                    ON ins.incident_location_id =
                                        temp_site_id
                                WHERE uar.org_id = in_org_id
                                  AND (
                                        LOWER(r.name) LIKE 'hod%'
                                     OR LOWER(r.name) LIKE '%site ehs%'
                                     OR LOWER(r.name) LIKE '%ehs head%'
                                     OR LOWER(r.name) LIKE '%plant head%'
                                  )
                                  AND ins.user_id = uar.user_id
                                  AND r.status = 1
                                )
                          AND (
                              temp_end_date < '2026-05-01'
                              OR
                              t.id IN (
                                  SELECT parent_task_id
                                  FROM tasks
                                  WHERE status = 1 AND parent_task_id IS NOT NULL
                                  GROUP BY parent_task_id
                                  HAVING COUNT(*) >= 10
                              )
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
                          AND plant_kpi_master_lookup_id =
                                in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id =
                                in_plant_kpi_master_config_id
                          AND status = 1;
                    END LOOP;

                    CLOSE cur;
                END;");
        }
    }
}
