/*
 * Installs sp_plantkpi_safety_committee_meeting, a stored procedure that scores one plant KPI
 * configuration for every active site_kpis row of an organisation. It reads the config thresholds
 * and looks up the task category and Open status once, then walks a cursor over the matching
 * site_kpis rows. For each row it counts qualifying committee meeting tasks in that row's date
 * window. It then writes the count and a 0 to 5 rating back to the same row. Down removes only the
 * procedure.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Version 260318153000 is a plain ordering key; FluentMigrator applies it between
    /// AddSafetyAlerts and InsertSafetyAlertsInAcmModules.
    /// </summary>
    [Migration(260318153000)]
    public class AddSafetyCommitteeMeetingStoredProcedure : Migration
    {
        /// <summary>
        /// A task counts only if all of these hold: it matches the org and site, it has the
        /// looked-up category, status is 0, is_parent is 1, and task_status is the Open id. Its
        /// creator must also be linked to the site in incident_sites and hold an active role in the
        /// org. That role's lowercased name must start with 'hod' or contain 'site ehs', 'ehs head'
        /// or 'plant head'. COUNT(*) always returns one row, so this SELECT never fires the NOT
        /// FOUND handler, and done stays 0 until FETCH runs out of rows.
        /// </summary>
        public override void Up()
        {
            // CREATE PROCEDURE fails if the name already exists, so dropping it first lets Up run
            // again and replace the body.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_safety_committee_meeting;");

            // When a category or status lookup finds nothing, it falls back to -1 so the count
            // returns 0 rather than comparing against NULL. In Binary mode the rating is 5 when r0
            // < r5 and count >= r5, or when r0 > r5 and count <= r5; otherwise it is 0. Otherwise
            // the direction comes from r0 and r5: with r1..r5 = 1,2,3,4,5 ascending, a count of 3
            // gives rating 3, and a count of 5 or more gives 5. Any NULL threshold yields rating
            // 0. The NOT FOUND handler also fires on empty lookup SELECTs, so done is set back to 0
            // just before the cursor opens. The date window covers whole days, from 00:00:00 on the
            // start date to 23:59:59 on the end date.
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

        /// <summary>
        /// Down drops only the procedure; the tables it reads and writes are left unchanged.
        /// </summary>
        public override void Down()
        {
            // IF EXISTS keeps Down from failing when the procedure was never created.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_safety_committee_meeting;");
        }
    }
}
