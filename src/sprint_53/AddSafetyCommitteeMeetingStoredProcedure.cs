/*
 * Installs a MySQL procedure that walks the active site_kpis rows for one organisation, lookup id
 * and config id. For each row it counts qualifying Safety Committee Meeting tasks inside that
 * row's date range and writes back the count and a 0–5 rating. The thresholds and unit are read
 * once from plant_kpi_master_config before a cursor visits the site rows. Each row is counted,
 * rated and updated in turn. Up installs a body whose creator-role filter also accepts names
 * containing 'meos - general'; Down installs one without that pattern.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    /// <summary>
    /// Adds stored procedure for Plant KPI Master - Safety Committee Meeting.
    /// 
    /// Logic:
    /// 1. Count tasks where:
    ///    - organisation matches
    ///    - site matches
    ///    - category = Safety Committee Meeting
    ///    - task_status = Open
    ///    - task created_on within KPI date range
    ///    - creator holds a HOD, site EHS, EHS head, plant head or MEOS - General role at the site
    ///
    /// 2. Rating calculation:
    /// 
    /// Binary:
    ///   If r0 < r5 → count >= r5 ? 5 : 0
    ///   If r0 > r5 → count <= r5 ? 5 : 0
    /// 
    /// Non-Binary:
    ///   If r0 > r5 → DESC logic
    ///   Else       → ASC logic
    /// 
    /// Final update:
    ///   achieved_number = found task count
    ///   achieved_rating = calculated rating
    /// </summary>
    [Migration(260803161500)]
    public class AddSafetyCommitteeMeetingStoredProcedure : Migration
    {
        /// <summary>
        /// Inside the procedure, a SELECT ... INTO that finds no row triggers the CONTINUE handler
        /// for NOT FOUND and sets done to 1. That is why done is reset to 0 after the config,
        /// category and status lookups and before OPEN; without the reset the loop would exit on
        /// its first pass. A missing category or Open-status id becomes -1, so the task filter
        /// compares against a value rather than NULL. A missing config row leaves r0–r5 at their
        /// default of 0 and unit_val NULL.
        /// </summary>
        public override void Up()
        {
            // Dropping first lets Up run whether or not a procedure with this name is already
            // installed, because CREATE PROCEDURE fails when the name exists.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_safety_committee_meeting;");

            // A counted task must be created between 00:00:00 on the start date and 23:59:59 on
            // the end date and have status 0 and is_parent 1. Its creator must hold a matching
            // active role in the organisation and be linked to the site through incident_sites.
            // 'hod%' matches only as a prefix; the other patterns match anywhere in the
            // lower-cased role name. Non-binary example, r0=0 and r1..r5 = 1,2,3,4,5: a count of 3
            // fails the < r1, < r2 and < r3 tests and passes < r4, so the rating is 3.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_safety_committee_meeting(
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

                DECLARE committee_meeting_count INT DEFAULT 0;
                DECLARE total_rating INT DEFAULT 0;

                DECLARE unit_val VARCHAR(50);

                DECLARE r0 INT DEFAULT 0;
                DECLARE r1 INT DEFAULT 0;
                DECLARE r2 INT DEFAULT 0;
                DECLARE r3 INT DEFAULT 0;
                DECLARE r4 INT DEFAULT 0;
                DECLARE r5 INT DEFAULT 0;

                DECLARE committee_category_id INT DEFAULT NULL;
                DECLARE open_status_id INT DEFAULT NULL;

                -- Cursor
                DECLARE cur CURSOR FOR
                    SELECT id, site_id, start_date, end_date
                    FROM site_kpis
                    WHERE organisation_id = in_org_id
                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                      AND status = 1;

                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                -- Get config
                SELECT c.unit,
                       c.rating_0,
                       c.rating_1,
                       c.rating_2,
                       c.rating_3,
                       c.rating_4,
                       c.rating_5
                INTO unit_val,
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

                -- Get Category
                SELECT id INTO committee_category_id
                FROM task_categories
                WHERE name = 'Safety Committee Meeting'
                  AND organisation_id = in_org_id
                LIMIT 1;

                IF committee_category_id IS NULL THEN
                    SET committee_category_id = -1;
                END IF;

                -- Get Open Status
                SELECT id INTO open_status_id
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
                    FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;

                    IF done = 1 THEN
                        LEAVE site_loop;
                    END IF;

                    -- Count Committee Meetings
                    SELECT IFNULL(COUNT(*), 0)
                    INTO committee_meeting_count
                    FROM tasks t
                    WHERE t.organisation_id = in_org_id
                      AND t.site_id = temp_site_id
                      AND t.category_id = committee_category_id
                      AND t.status = 0
                      AND t.is_parent = 1
                      AND t.task_status = open_status_id
                      AND t.created_on BETWEEN
                            CONCAT(DATE(temp_start_date), ' 00:00:00')
                            AND CONCAT(DATE(temp_end_date), ' 23:59:59')
                      AND t.created_by IN (
                            SELECT uar.user_id
                            FROM user_acm_role uar
                            JOIN acm_roles r ON r.id = uar.acm_role_id
                            JOIN incident_sites ins ON ins.incident_location_id = temp_site_id
                            WHERE uar.org_id = in_org_id
                              AND (
                                    LOWER(r.name) LIKE 'hod%'
                                 OR LOWER(r.name) LIKE '%site ehs%'
                                 OR LOWER(r.name) LIKE '%ehs head%'
                                 OR LOWER(r.name) LIKE '%plant head%'
                                 OR LOWER(r.name) LIKE '%meos - general%'
                              )
                              AND ins.user_id = uar.user_id
                              AND r.status = 1
                      );

                    -- =========================
                    -- FINAL RATING LOGIC
                    -- =========================

                    IF unit_val = 'Binary' THEN

                        IF r0 IS NULL OR r5 IS NULL THEN
                            SET total_rating = 0;

                        ELSEIF r0 < r5 THEN
                            IF committee_meeting_count >= r5 THEN
                                SET total_rating = 5;
                            ELSE
                                SET total_rating = 0;
                            END IF;

                        ELSEIF r0 > r5 THEN
                            IF committee_meeting_count <= r5 THEN
                                SET total_rating = 5;
                            ELSE
                                SET total_rating = 0;
                            END IF;

                        ELSE
                            SET total_rating = 0;
                        END IF;

                    ELSE

                        IF r0 IS NULL OR r1 IS NULL OR r2 IS NULL OR r3 IS NULL OR r4 IS NULL OR r5 IS NULL THEN
                            SET total_rating = 0;

                        ELSEIF r0 > r5 THEN

                            -- DESC
                            IF committee_meeting_count > r1 THEN
                                SET total_rating = 0;
                            ELSEIF committee_meeting_count > r2 THEN
                                SET total_rating = 1;
                            ELSEIF committee_meeting_count > r3 THEN
                                SET total_rating = 2;
                            ELSEIF committee_meeting_count > r4 THEN
                                SET total_rating = 3;
                            ELSEIF committee_meeting_count > r5 THEN
                                SET total_rating = 4;
                            ELSE
                                SET total_rating = 5;
                            END IF;

                        ELSE

                            -- ASC
                            IF committee_meeting_count < r1 THEN
                                SET total_rating = 0;
                            ELSEIF committee_meeting_count < r2 THEN
                                SET total_rating = 1;
                            ELSEIF committee_meeting_count < r3 THEN
                                SET total_rating = 2;
                            ELSEIF committee_meeting_count < r4 THEN
                                SET total_rating = 3;
                            ELSEIF committee_meeting_count < r5 THEN
                                SET total_rating = 4;
                            ELSE
                                SET total_rating = 5;
                            END IF;

                        END IF;

                    END IF;

                    -- Update KPI
                    UPDATE site_kpis
                    SET achieved_number = committee_meeting_count,
                        achieved_rating = total_rating
                    WHERE id = temp_id
                      AND site_id = temp_site_id
                      AND organisation_id = in_org_id
                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                      AND status = 1;

                END LOOP;

                CLOSE cur;
            END;");
        }

        /// <summary>
        /// Down rates with the same rules. Descending example, r0=10 and r1..r5 = 8,6,4,2,0: a
        /// count of 5 is not above 8 or 6 but is above 4, giving 2, and a count of 0 passes no test
        /// and gets 5. Binary example, r0=0 and r5=2: a count of 3 meets r5 and gets 5, while a
        /// count of 1 gets 0. When r0 equals r5, a binary config always gets 0 and a non-binary one
        /// uses the ascending branch.
        /// </summary>
        public override void Down()
        {
            // As in Up, dropping first lets the rollback run whether or not the procedure is
            // present.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_safety_committee_meeting;");

            // This body matches Up's except that the creator-role filter has four patterns,
            // without '%meos - general%', so tasks created by users whose only matching role is
            // that one are no longer counted after rollback.
            Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_safety_committee_meeting(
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

                DECLARE committee_meeting_count INT DEFAULT 0;
                DECLARE total_rating INT DEFAULT 0;

                DECLARE unit_val VARCHAR(50);

                DECLARE r0 INT DEFAULT 0;
                DECLARE r1 INT DEFAULT 0;
                DECLARE r2 INT DEFAULT 0;
                DECLARE r3 INT DEFAULT 0;
                DECLARE r4 INT DEFAULT 0;
                DECLARE r5 INT DEFAULT 0;

                DECLARE committee_category_id INT DEFAULT NULL;
                DECLARE open_status_id INT DEFAULT NULL;

                -- Cursor
                DECLARE cur CURSOR FOR
                    SELECT id, site_id, start_date, end_date
                    FROM site_kpis
                    WHERE organisation_id = in_org_id
                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                      AND status = 1;

                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                -- Get config
                SELECT c.unit,
                       c.rating_0,
                       c.rating_1,
                       c.rating_2,
                       c.rating_3,
                       c.rating_4,
                       c.rating_5
                INTO unit_val,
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

                -- Get Category
                SELECT id INTO committee_category_id
                FROM task_categories
                WHERE name = 'Safety Committee Meeting'
                  AND organisation_id = in_org_id
                LIMIT 1;

                IF committee_category_id IS NULL THEN
                    SET committee_category_id = -1;
                END IF;

                -- Get Open Status
                SELECT id INTO open_status_id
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
                    FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;

                    IF done = 1 THEN
                        LEAVE site_loop;
                    END IF;

                    -- Count Committee Meetings
                    SELECT IFNULL(COUNT(*), 0)
                    INTO committee_meeting_count
                    FROM tasks t
                    WHERE t.organisation_id = in_org_id
                      AND t.site_id = temp_site_id
                      AND t.category_id = committee_category_id
                      AND t.status = 0
                      AND t.is_parent = 1
                      AND t.task_status = open_status_id
                      AND t.created_on BETWEEN
                            CONCAT(DATE(temp_start_date), ' 00:00:00')
                            AND CONCAT(DATE(temp_end_date), ' 23:59:59')
                      AND t.created_by IN (
                            SELECT uar.user_id
                            FROM user_acm_role uar
                            JOIN acm_roles r ON r.id = uar.acm_role_id
                            JOIN incident_sites ins ON ins.incident_location_id = temp_site_id
                            WHERE uar.org_id = in_org_id
                              AND (
                                    LOWER(r.name) LIKE 'hod%'
                                 OR LOWER(r.name) LIKE '%site ehs%'
                                 OR LOWER(r.name) LIKE '%ehs head%'
                                 OR LOWER(r.name) LIKE '%plant head%'
                              )
                              AND ins.user_id = uar.user_id
                              AND r.status = 1
                      );

                    -- =========================
                    -- FINAL RATING LOGIC
                    -- =========================

                    IF unit_val = 'Binary' THEN

                        IF r0 IS NULL OR r5 IS NULL THEN
                            SET total_rating = 0;

                        ELSEIF r0 < r5 THEN
                            IF committee_meeting_count >= r5 THEN
                                SET total_rating = 5;
                            ELSE
                                SET total_rating = 0;
                            END IF;

                        ELSEIF r0 > r5 THEN
                            IF committee_meeting_count <= r5 THEN
                                SET total_rating = 5;
                            ELSE
                                SET total_rating = 0;
                            END IF;

                        ELSE
                            SET total_rating = 0;
                        END IF;

                    ELSE

                        IF r0 IS NULL OR r1 IS NULL OR r2 IS NULL OR r3 IS NULL OR r4 IS NULL OR r5 IS NULL THEN
                            SET total_rating = 0;

                        ELSEIF r0 > r5 THEN

                            -- DESC
                            IF committee_meeting_count > r1 THEN
                                SET total_rating = 0;
                            ELSEIF committee_meeting_count > r2 THEN
                                SET total_rating = 1;
                            ELSEIF committee_meeting_count > r3 THEN
                                SET total_rating = 2;
                            ELSEIF committee_meeting_count > r4 THEN
                                SET total_rating = 3;
                            ELSEIF committee_meeting_count > r5 THEN
                                SET total_rating = 4;
                            ELSE
                                SET total_rating = 5;
                            END IF;

                        ELSE

                            -- ASC
                            IF committee_meeting_count < r1 THEN
                                SET total_rating = 0;
                            ELSEIF committee_meeting_count < r2 THEN
                                SET total_rating = 1;
                            ELSEIF committee_meeting_count < r3 THEN
                                SET total_rating = 2;
                            ELSEIF committee_meeting_count < r4 THEN
                                SET total_rating = 3;
                            ELSEIF committee_meeting_count < r5 THEN
                                SET total_rating = 4;
                            ELSE
                                SET total_rating = 5;
                            END IF;

                        END IF;

                    END IF;

                    -- Update KPI
                    UPDATE site_kpis
                    SET achieved_number = committee_meeting_count,
                        achieved_rating = total_rating
                    WHERE id = temp_id
                      AND site_id = temp_site_id
                      AND organisation_id = in_org_id
                      AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                      AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                      AND status = 1;

                END LOOP;

                CLOSE cur;
            END;");
        }
    }
}
