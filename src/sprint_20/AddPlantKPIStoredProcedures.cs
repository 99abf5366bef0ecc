/*
 * Installs three MySQL stored procedures that score plant KPIs per site. Each walks the active
 * site_kpis rows for one organisation and lookup id with a cursor. For each row it counts a
 * measure between that row's start and end dates: incidents, tasks, or distinct users who reported
 * incidents. It turns the count into a rating from 0 to 5 using the five thresholds in the row's
 * plant_kpi_master_config entry, and writes the count and rating back to site_kpis. A NULL
 * category argument drops the category filter; Down drops all three procedures.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250807184506, TransactionBehavior.Default)]
    public class AddPlantKPIStoredProcedures : Migration
    {
        public override void Up()
        {
            // Counts incidents per site. The NOT FOUND handler that ends the cursor loop also
            // fires when the threshold SELECT finds no active config row, so done is reset to 0
            // after that SELECT to keep the loop going; in that case the rating stays NULL and is
            // written as NULL. The CASE picks the first threshold the count falls below: with
            // rating_1 to rating_5 of 1, 3, 5, 10 and 20, a count of 0 rates 0, a count of 4 rates
            // 2 and a count of 25 rates 5. BETWEEN includes both end dates.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incidents`(
    IN in_org_id INT,
    IN in_plant_kpi_master_lookup_id INT,
    IN in_category_id INT
)
BEGIN
    -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_site_id INT;
    DECLARE temp_plant_kpi_master_config_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_incidents INT;
    DECLARE incident_rating INT;

    -- Cursor declaration
    DECLARE cur CURSOR FOR
        SELECT site_id, plant_kpi_master_config_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND status = 1;

    -- Exit Handler for Cursor
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_site_id, temp_plant_kpi_master_config_id, temp_start_date, temp_end_date;
        IF done THEN
            LEAVE site_loop;
        END IF;

        SET total_incidents = 0;
        SET incident_rating = NULL;

        -- Calculate total incidents for the current site and date range
        SELECT COUNT(*) INTO total_incidents
        FROM incidents
        WHERE location_id = temp_site_id
          AND organisation_id = in_org_id
          AND (in_category_id IS NULL OR division_id = in_category_id)
          AND incident_created_on BETWEEN temp_start_date AND temp_end_date
          AND status = 1;

        -- Evaluate incident_rating based on the threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN total_incidents < rating_1 THEN 0
                WHEN total_incidents < rating_2 THEN 1
                WHEN total_incidents < rating_3 THEN 2
                WHEN total_incidents < rating_4 THEN 3
                WHEN total_incidents < rating_5 THEN 4
                ELSE 5
            END
        INTO incident_rating
        FROM plant_kpi_master_config
        WHERE id = temp_plant_kpi_master_config_id and status = 1 
        LIMIT 1;
        SET done = 0;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_incidents,
            achieved_rating = incident_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");
            // Same flow for tasks, matched on site_id and filtered by category_id rather than
            // division_id. total_tasks is not reset before its SELECT, but COUNT always returns
            // one row, so it is overwritten on every pass. The UPDATE matches on site,
            // organisation, lookup and status only, not on dates or config id. When several active
            // site_kpis rows share a site, each pass therefore overwrites all of them, and the
            // values from the last fetched row remain.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_tasks`(
   IN in_org_id INT,
   IN in_plant_kpi_master_lookup_id INT,
   IN in_category_id INT
)
BEGIN
    -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_site_id INT;
    DECLARE temp_plant_kpi_master_config_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE total_tasks INT DEFAULT 0;     
    DECLARE total_rating INT DEFAULT 0;
    
    -- Cursor to select each relevant site and their date range
    DECLARE cur CURSOR FOR
        SELECT site_id, plant_kpi_master_config_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_site_id, temp_plant_kpi_master_config_id, temp_start_date, temp_end_date;
        IF done = 1 THEN
            LEAVE site_loop;
        END IF;

        -- Calculate total_tasks
        SELECT IFNULL(COUNT(*), 0) INTO total_tasks
        FROM tasks AS t
        WHERE t.organisation_id = in_org_id
          AND (in_category_id IS NULL OR t.category_id = in_category_id)
          AND t.site_id = temp_site_id
          AND t.status = 1
          AND t.created_on BETWEEN temp_start_date AND temp_end_date;

        SET total_rating = NULL;

        -- Determine incident_rating based on threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN total_tasks < rating_1 THEN 0
                WHEN total_tasks < rating_2 THEN 1
                WHEN total_tasks < rating_3 THEN 2
                WHEN total_tasks < rating_4 THEN 3
                WHEN total_tasks < rating_5 THEN 4
                ELSE 5
            END
        INTO total_rating
        FROM plant_kpi_master_config
        WHERE id = temp_plant_kpi_master_config_id
          AND status = 1
        LIMIT 1;
        SET done = 0;

        -- Update the achieved_number and achieved_rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_tasks,
            achieved_rating = total_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");
            // Counts distinct user_id values among the site's active incidents in range, so one
            // user reporting five incidents counts once and NULL user ids are not counted; the
            // rating and write-back follow the incident procedure.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_reported_users_count`(
    IN in_org_id INT,
   IN in_plant_kpi_master_lookup_id INT,
   IN in_category_id INT
)
BEGIN
   -- Variable Declarations
    DECLARE done INT DEFAULT 0;
    DECLARE temp_site_id INT;
    DECLARE temp_plant_kpi_master_config_id INT;
    DECLARE temp_start_date DATETIME;
    DECLARE temp_end_date DATETIME;
    DECLARE unique_user_count INT DEFAULT 0;     
    DECLARE users_rating INT DEFAULT 0;

    -- Cursor for relevant user_kpis
    DECLARE cur CURSOR FOR
        SELECT site_id, plant_kpi_master_config_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = TRUE;

    OPEN cur; 

    site_loop: LOOP
        FETCH cur INTO temp_site_id, temp_plant_kpi_master_config_id, temp_start_date, temp_end_date;
        IF done = 1 THEN
            LEAVE site_loop;
        END IF;

        SET unique_user_count = 0;
        SET users_rating = NULL;
        
        -- Calculate total incidents for the current site and date range
        SELECT COUNT(DISTINCT user_id) INTO unique_user_count
		FROM incidents
		WHERE location_id = temp_site_id
		AND organisation_id = in_org_id
		AND (in_category_id IS NULL OR division_id = in_category_id)
		AND incident_created_on BETWEEN temp_start_date AND temp_end_date
		AND status = 1;

        -- Evaluate incident_rating based on the threshold values in plant_kpi_master_config
        SELECT
            CASE
                WHEN unique_user_count < rating_1 THEN 0
                WHEN unique_user_count < rating_2 THEN 1
                WHEN unique_user_count < rating_3 THEN 2
                WHEN unique_user_count < rating_4 THEN 3
                WHEN unique_user_count < rating_5 THEN 4
                ELSE 5
            END
        INTO users_rating
        FROM plant_kpi_master_config
        WHERE id = temp_plant_kpi_master_config_id and status = 1 
        LIMIT 1;
        SET done = 0;

        -- Update the achieved_number and rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = unique_user_count,
            achieved_rating = users_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND status = 1;
    END LOOP;

    CLOSE cur;
END");
        }

        public override void Down()
        {
            // IF EXISTS lets Down finish even when a procedure is already gone, whereas Up's
            // CREATE PROCEDURE fails if any of the three already exists.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incidents;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_incident_reported_users_count;");
        }
    }
}
