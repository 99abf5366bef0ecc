/*
 * Installs a MySQL stored procedure that computes site KPI achievements from reportable injuries.
 * A cursor visits each active site_kpis row for the given organisation and lookup/config pair. It
 * counts that site's active Injury incidents with is_reportable = 1 created within the row's start
 * and end days. It grades the count 0–5 against the config row's thresholds and stores the count
 * and grade on the same row. Down removes the procedure.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    /// <summary>
    /// Its version is lower than AddPlantKpiNonReportableCalculations (251222133000), so it is
    /// applied first; the two procedures share all logic except the is_reportable filter.
    /// </summary>
    [Migration(251222130000)]
    public class AddPlantKpiReportableCalculations : Migration
    {
        /// <summary>
        /// The procedure body is passed to the server as a single statement; running Up while
        /// sp_plantkpi_reportable_accidents already exists makes CREATE PROCEDURE fail.
        /// </summary>
        public override void Up()
        {
            // The loop ends only when FETCH runs past the last cursor row, because COUNT always
            // returns one row and so never sets done inside the loop. A rating_0 greater than
            // rating_5 selects descending grading; equal values fall to the ascending branch.
            // Ascending thresholds 1,3,5,7,9,11 with a count of 6 give rating 3 (first match is <=
            // 7). Descending 5,4,3,2,1,0 with a count of 0 give 5. For Binary units, rating_0 = 1
            // and a count of 0 give 5. A missing Injury category leaves the category id at its
            // default 0.
            Execute.Sql(@"
        CREATE PROCEDURE sp_plantkpi_reportable_accidents(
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
            DECLARE injury_incident_cat_id INT DEFAULT 0;
            DECLARE unit_val VARCHAR(50);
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

            -- get Incident category id for Injury
            SELECT ic.id
            INTO injury_incident_cat_id
            FROM incident_management_incident_categories ic
            WHERE ic.category_name = 'Injury'
              AND ic.organisation_id = in_org_id
              AND ic.status = 1
            LIMIT 1;

            -- fetch rating thresholds from plant_kpi_master_config
            SELECT c.unit,
                   c.rating_0,
                   c.rating_1,
                   c.rating_2,
                   c.rating_3,
                   c.rating_4,
                   c.rating_5
            INTO unit_val,
                 rating_0,
                 rating_1,
                 rating_2,
                 rating_3,
                 rating_4,
                 rating_5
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

                -- count distinct reportable Injury incidents
                SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                INTO total_investigated_incidents
                FROM incident_management_incidents i
                WHERE i.organisation_id = in_org_id
                  AND i.site_id = temp_site_id
                  AND i.category_id = injury_incident_cat_id
                  AND i.is_reportable = 1
                  AND i.status = 1
                  AND i.created_on BETWEEN
                        CONCAT(DATE(temp_start_date), ' 00:00:00')
                    AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                -- compute achieved_rating using rating_0..rating_5
                IF unit_val = 'Binary' THEN
                    SET achieved_rating = CASE
                        WHEN total_investigated_incidents >= rating_0 THEN 0
                        ELSE 5
                    END;
                ELSE
                    -- (ASC / DESC auto-detect)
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
                        -- ASCENDING ORDER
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
        }

        /// <summary>
        /// IF EXISTS makes Down succeed whether or not Up created the procedure.
        /// </summary>
        public override void Down()
        {
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_reportable_accidents;");
        }
    }
}
