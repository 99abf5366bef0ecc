/*
 * Replaces the stored procedure that fills in fire-accident KPI results for one organisation's
 * site KPI rows. The procedure reads a unit and rating thresholds from one active
 * plant_kpi_master_config row. It then walks each active site_kpis row for the given lookup and
 * config ids with a cursor and counts matching incidents at that row's site within its date range.
 * It turns that count into a rating from 0 to 5 and writes both values back to the same row. Up
 * installs a version that counts only incidents whose treatment_of_injury is 'Fire'; Down
 * reinstalls one without that filter.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    /// <summary>
    /// Both directions drop and re-create the procedure with the same four parameters, so callers
    /// need no change whichever definition is installed.
    /// </summary>
    [Migration(260709235000)]
    public class UpdateFireAccidentsKPI : Migration
    {
        /// <summary>
        /// Up resets done to 0 right after reading the config. If no active config row matches,
        /// that SELECT ... INTO raises NOT FOUND and the CONTINUE handler sets done = 1, which
        /// would otherwise end the loop at its first check. In that case the unit and thresholds
        /// stay NULL, every comparison is unknown, and each row falls to an ELSE branch and gets
        /// rating 5, even with a count of 0.
        /// </summary>
        public override void Up()
        {
            // CREATE PROCEDURE fails when a procedure of that name exists, so the current one is
            // dropped first in its own statement. IF EXISTS lets this run on a database that has
            // none.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_accidents;");

            // The category is assigned with SET and a scalar subquery, so every site gets a fresh
            // value: NULL when no active Fire category is linked to it, with no NOT FOUND raised.
            // As a result, done is set only when the cursor runs out, and such a site gets
            // achieved_number 0. LIKE '%Fire%' accepts any name containing Fire, and with several
            // matches, LIMIT 1 without ORDER BY leaves the choice to the server. The count covers
            // 00:00:00 on start_date's day through 23:59:59 on end_date's day, so the time parts
            // of the stored dates are ignored.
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

            -- Exit Handler for Cursor
            DECLARE CONTINUE HANDLER
                FOR NOT FOUND SET done = 1;

            -- Get unit and config thresholds
            SELECT
                c.unit,
                c.rating_0,
                c.rating_1,
                c.rating_2,
                c.rating_3,
                c.rating_4,
                c.rating_5
            INTO
                unit_val,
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

            SET done = 0;

            OPEN cur;

            site_loop: LOOP

                FETCH cur
                INTO
                    temp_id,
                    temp_site_id,
                    temp_start_date,
                    temp_end_date;

                IF done THEN
                    LEAVE site_loop;
                END IF;

                -- Get Fire & Others category for this site
                SET fao_category_id = (
                    SELECT imic.id
                    FROM incident_management_incident_categories imic
                    JOIN incident_management_incident_category_sites imics
                        ON imics.category_id = imic.id
                    WHERE imic.status = 1
                      AND imics.status = 1
                      AND imic.organisation_id = in_org_id
                      AND imics.site_id = temp_site_id
                      AND imic.category_name LIKE '%Fire%'
                    LIMIT 1
                );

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
                      AND i.treatment_of_injury = 'Fire'
                      AND i.created_on BETWEEN
                            CONCAT(
                                DATE(temp_start_date),
                                ' 00:00:00'
                            )
                            AND CONCAT(
                                DATE(temp_end_date),
                                ' 23:59:59'
                            )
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
        /// Down reinstalls a definition that counts every active incident in the site's Fire
        /// category regardless of treatment_of_injury. It does not reset done after the config
        /// read, and it fills fao_category_id with SELECT ... INTO instead of a subquery. Rolling
        /// back can therefore raise achieved_number and change ratings for the same periods.
        /// </summary>
        public override void Down()
        {
            // The drop is needed here as well, since Up left a procedure of the same name in
            // place.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_accidents;");

            // Ratings are worked out the same way in both definitions. With a Binary unit only r0
            // is compared: with r0 = 1, a count of 0 gives 5 and any count of 1 or more gives 0.
            // Otherwise the thresholds are checked in ascending order, and the first one the count
            // does not exceed sets the rating. With r0 to r4 set to 0, 2, 4, 6 and 8, counts of 0,
            // 3 and 9 give 0, 2 and 5. The UPDATE repeats the cursor's filters alongside the row
            // id, so it writes only the row just fetched.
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

            -- Exit Handler for Cursor
            DECLARE CONTINUE HANDLER
                FOR NOT FOUND SET done = 1;

            -- Get unit and config thresholds
            SELECT
                c.unit,
                c.rating_0,
                c.rating_1,
                c.rating_2,
                c.rating_3,
                c.rating_4,
                c.rating_5
            INTO
                unit_val,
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

            OPEN cur;

            site_loop: LOOP

                FETCH cur
                INTO
                    temp_id,
                    temp_site_id,
                    temp_start_date,
                    temp_end_date;

                IF done THEN
                    LEAVE site_loop;
                END IF;

                -- Get Fire & Others category for this site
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
                            CONCAT(
                                DATE(temp_start_date),
                                ' 00:00:00'
                            )
                            AND CONCAT(
                                DATE(temp_end_date),
                                ' 23:59:59'
                            )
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
