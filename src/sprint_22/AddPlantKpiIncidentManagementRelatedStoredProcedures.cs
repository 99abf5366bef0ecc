/*
 * Installs six MySQL stored procedures that recompute plant KPI results. Each one walks, with a
 * cursor, every active site_kpis row for a given organisation, lookup id and config id. For each
 * row it counts matching records created at that row's site inside its start_date to end_date
 * window, then writes the count and a rating derived from plant_kpi_master_config into
 * achieved_number and achieved_rating. Four procedures count incidents in a category found by
 * name, and three of those also require a pattern in the incident's check text. One counts
 * incidents whose Submit-to-FIRReleased hour difference is at most 8, and one counts tasks. Up
 * drops and recreates all six, and Down drops them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending order of this version number and records it once
    /// applied, so changing it makes the runner treat the class as a new, unapplied migration.
    /// </summary>
    [Migration(250911223515)]
    public class AddPlantKpiIncidentManagementRelatedStoredProcedures : Migration
    {
        /// <summary>
        /// Drops run before creates because MySQL's CREATE PROCEDURE fails when the name already
        /// exists. Each procedure body goes in a single Execute.Sql call, so no DELIMITER change is
        /// needed, since DELIMITER is a command of the mysql client and not of the server. All six
        /// procedures read the config row before opening the cursor. If no active config row
        /// matches, that SELECT INTO raises NOT FOUND, the CONTINUE handler sets done to 1, and the
        /// first FETCH then leaves the loop, so no site_kpis row is updated.
        /// </summary>
        public override void Up()
        {
            // IF EXISTS makes each drop a no-op where the procedure is absent, so Up works both on
            // a fresh schema and on one that already holds these procedures, and a rerun replaces
            // their bodies.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fac;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fir_released;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_other;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_lost_time;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_hospital_treatment;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");

            // Scores incidents in the site's injury category whose check text pairs Check
            // "Treatment Of Injury" with Value 1 or 3. The doubled quotes in the verbatim C#
            // string reach MySQL as single double quotes, and [^}]* keeps both keys inside one
            // brace-delimited object. For Binary units, a count reaching rating_0 rates 0 and
            // anything lower rates 5, so with rating_0 = 1 zero incidents score 5. Otherwise the
            // first threshold the count is below sets the rating: with thresholds 1 to 5, a count
            // of 3 fails 1, 2 and 3, stops at 4 and rates 3. A NULL threshold never matches.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_fac`(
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
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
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
        
        -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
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
        
        -- Get Fire & Others category for this site
        SELECT imic.id
        INTO injury_category_id
        FROM incident_management_incident_categories imic
        JOIN incident_management_incident_category_sites imics 
              ON imics.category_id = imic.id
        WHERE imic.status = 1 
          AND imics.status = 1 
          AND imic.organisation_id = in_org_id 
          AND imics.site_id = temp_site_id 
          AND imic.category_name LIKE '%Injury%'
        LIMIT 1;
        
        -- Null check before counting
		IF done = 1 OR injury_category_id IS NULL THEN
			SET done = 0;
			SET total_incidents = 0;
		ELSE
        -- Count incidents with ""Treatment Of Injury"" = 1,3
        SELECT COUNT(*)
        INTO total_incidents
        FROM incident_management_incidents i
        JOIN incident_management_incident_checks c 
            ON i.id = c.incident_management_incident_id
        WHERE i.site_id = temp_site_id
          AND i.organisation_id = in_org_id
          AND i.created_on BETWEEN temp_start_date AND temp_end_date
          AND i.category_id = injury_category_id
          AND i.status = 1 
          AND c.status = 1
		  AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Treatment Of Injury""[^}]*""Value""[[:space:]]*:[[:space:]]*(1|3)';
          END IF;

        -- Evaluate incident_rating
        IF unit_val = 'Binary' THEN
            -- Special Binary Logic driven by rating_0
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            -- Threshold-based logic
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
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
END");
            // Counts the site's active incidents in the window that have a Submit and a
            // FIRReleased status-user row whose TIMESTAMPDIFF in hours is at most 8. TIMESTAMPDIFF
            // truncates to whole hours, so a gap of 8 h 59 min yields 8 and counts. Each
            // qualifying Submit/FIRReleased pair adds one. COUNT always returns a row, so unlike
            // the category lookups it never trips the NOT FOUND handler. The non-Binary rating
            // scales the count against rating_5: with rating_5 = 10, a count of 3 gives CEIL(1.5)
            // = 2, while 12 gives 6, which is capped to 5. The 5.0 keeps the division fractional.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_fir_released`(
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
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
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
	
    -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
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
        
        -- Count incidents where FIR Released is within 8 hours of Submit
		SELECT COUNT(*)
		INTO total_incidents
		FROM incident_management_incidents i
		JOIN incident_management_status_users su_submit ON su_submit.incident_management_id = i.id
		JOIN incident_management_incident_statuses s_submit ON s_submit.id = su_submit.incident_management_status_id AND s_submit.name = 'Submit' AND s_submit.organisation_id = in_org_id
		JOIN incident_management_status_users su_fir ON su_fir.incident_management_id = i.id 
        JOIN incident_management_incident_statuses s_fir ON s_fir.id = su_fir.incident_management_status_id AND s_fir.name = 'FIRReleased' AND s_fir.organisation_id = in_org_id
		WHERE i.site_id = temp_site_id
		  AND i.organisation_id = in_org_id
		  AND i.created_on BETWEEN temp_start_date AND temp_end_date
		  AND TIMESTAMPDIFF(HOUR, su_submit.created_on, su_fir.created_on) <= 8
		  AND i.status = 1;        

        IF unit_val = 'Binary' THEN
		SET incident_rating = CASE 
			WHEN total_incidents >= rating0 THEN 0 
			ELSE 5 
		END;
		ELSE
		-- Normalized threshold rating
		SET incident_rating = CASE
			WHEN total_incidents = 0 THEN 0
			WHEN r5 IS NULL OR r5 = 0 THEN 0
			ELSE LEAST(5, CEIL(total_incidents * 5.0 / r5))
		END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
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
END");
            // Counts the site's active incidents in the first linked category whose name contains
            // Fire. It uses the same lookup, NOT FOUND reset and threshold rating as the injury
            // procedures, but has no join to check rows, so each incident adds exactly one.
            // BETWEEN includes both window ends, so an incident created exactly at end_date
            // counts. The UPDATE touches only the fetched row, and only while its status is still
            // 1.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_fire_other`(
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
    DECLARE rating0 INT;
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
        INTO unit_val, rating0, r1, r2, r3, r4, r5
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
		IF done = 1 OR fao_category_id IS NULL THEN
			SET done = 0;
			SET total_incidents = 0;
		ELSE
			-- Count incidents
			SELECT COUNT(*)
			INTO total_incidents
			FROM incident_management_incidents i
			WHERE i.site_id = temp_site_id
			  AND i.organisation_id = in_org_id
			  AND i.category_id = fao_category_id
			  AND i.created_on BETWEEN temp_start_date AND temp_end_date
			  AND i.status = 1;
		END IF;

        -- Evaluate rating
        IF unit_val = 'Binary' THEN
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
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
END");
            // Same flow as the fac procedure, but the check must be Category of Incident with
            // Value 1, 2 or 3. When no active category containing Injury is linked to the site,
            // the SELECT INTO leaves injury_category_id holding its previous value and the handler
            // sets done. The IF then resets done to 0 so the loop keeps fetching, and a count of 0
            // is written. With several matching categories and no ORDER BY, which one LIMIT 1
            // picks is not fixed. COUNT(*) counts joined check rows, so an incident with two
            // matching active check rows adds two.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_lost_time`(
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
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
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
    
    -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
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
        
        -- Get Fire & Others category for this site
        SELECT imic.id
        INTO injury_category_id
        FROM incident_management_incident_categories imic
        JOIN incident_management_incident_category_sites imics 
              ON imics.category_id = imic.id
        WHERE imic.status = 1 
          AND imics.status = 1 
          AND imic.organisation_id = in_org_id 
          AND imics.site_id = temp_site_id 
          AND imic.category_name LIKE '%Injury%'
        LIMIT 1;
        
        -- Null check before counting
		IF done = 1 OR injury_category_id IS NULL THEN
			SET done = 0;
			SET total_incidents = 0;
		ELSE
        -- Count incidents with ""Category of Incident"" = 1,2,3
        SELECT COUNT(*)
        INTO total_incidents
        FROM incident_management_incidents i
        JOIN incident_management_incident_checks c 
            ON i.id = c.incident_management_incident_id
        WHERE i.site_id = temp_site_id
          AND i.organisation_id = in_org_id
          AND i.created_on BETWEEN temp_start_date AND temp_end_date
          AND i.category_id = injury_category_id
          AND i.status = 1 
          AND c.status = 1
		  AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Category of Incident""[^}]*""Value""[[:space:]]*:[[:space:]]*(1|2|3)';
          END IF;

        -- Evaluate incident_rating
        IF unit_val = 'Binary' THEN
            -- Special Binary Logic driven by rating_0
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            -- Threshold-based logic
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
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
END");
            // Same flow as the fac procedure, but the Treatment Of Injury value must be 2. The
            // verbatim C# string passes \\b unchanged, and under MySQL's default backslash
            // escaping the SQL literal reduces it to \b, a regex word boundary. As a result,
            // Value: 2 followed by a comma or brace matches, while Value: 25 does not.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_incident_management_hospital_treatment`(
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
    DECLARE injury_category_id INT DEFAULT 0;

    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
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
    
        -- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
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
        
        -- Get Fire & Others category for this site
        SELECT imic.id
        INTO injury_category_id
        FROM incident_management_incident_categories imic
        JOIN incident_management_incident_category_sites imics 
              ON imics.category_id = imic.id
        WHERE imic.status = 1 
          AND imics.status = 1 
          AND imic.organisation_id = in_org_id 
          AND imics.site_id = temp_site_id 
          AND imic.category_name LIKE '%Injury%'
        LIMIT 1;
        
        -- Null check before counting
		IF done = 1 OR injury_category_id IS NULL THEN
			SET done = 0;
			SET total_incidents = 0;
		ELSE
        -- Count incidents with ""Treatment Of Injury"" = 2
        SELECT COUNT(*)
        INTO total_incidents
        FROM incident_management_incidents i
        JOIN incident_management_incident_checks c ON i.id = c.incident_management_incident_id
        WHERE i.site_id = temp_site_id
          AND i.organisation_id = in_org_id
          AND i.created_on BETWEEN temp_start_date AND temp_end_date
          AND i.category_id = injury_category_id
          AND i.status = 1 
          AND c.status = 1
          AND c.checks REGEXP '{[^}]*""Check""[[:space:]]*:[[:space:]]*""Treatment Of Injury""[^}]*""Value""[[:space:]]*:[[:space:]]*2\\b';
		END IF;

        -- Evaluate incident_rating
        IF unit_val = 'Binary' THEN
            -- Special Binary Logic driven by rating_0
            SET incident_rating = CASE 
                WHEN total_incidents >= rating0 THEN 0 
                ELSE 5 
            END;
        ELSE
            -- Threshold-based logic
            SET incident_rating = CASE
                WHEN total_incidents < r1 THEN 0
                WHEN total_incidents < r2 THEN 1
                WHEN total_incidents < r3 THEN 2
                WHEN total_incidents < r4 THEN 3
                WHEN total_incidents < r5 THEN 4
                ELSE 5
            END;
        END IF;

        -- Update the achieved_number and rating in the site_kpis table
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
END");
            // Counts the organisation's active tasks at the site in the window. A NULL
            // in_category_id makes the category test true, so tasks of every category count, while
            // any other value restricts the count to that category. Rating follows the
            // fir_released procedure: Binary gives 0 once rating_0 is reached and 5 below it.
            // Otherwise a zero count, or a NULL or zero rating_5, gives 0, and other counts scale
            // to CEIL(count * 5 / rating_5) capped at 5; for example, 2 tasks against rating_5 = 4
            // give CEIL(2.5) = 3.
            Execute.Sql(@"CREATE PROCEDURE `sp_plantkpi_tasks`(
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
    DECLARE total_tasks INT DEFAULT 0;     
    DECLARE total_rating INT DEFAULT 0;
    
    -- Config values (per site/config)
    DECLARE unit_val VARCHAR(50);
    DECLARE rating0 INT;
    DECLARE r1 INT; 
    DECLARE r2 INT; 
    DECLARE r3 INT; 
    DECLARE r4 INT; 
    DECLARE r5 INT;
    
    -- Cursor to select each relevant site and their date range
    DECLARE cur CURSOR FOR
        SELECT id, site_id, start_date, end_date
        FROM site_kpis
        WHERE organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND status = 1;

    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
   
			-- Get unit and config values for this row's config
        SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
        INTO unit_val, rating0, r1, r2, r3, r4, r5
        FROM plant_kpi_master_config c 
        WHERE c.id = in_plant_kpi_master_config_id
          AND c.status = 1
        LIMIT 1;
    OPEN cur;

    site_loop: LOOP
        FETCH cur INTO temp_id, temp_site_id, temp_start_date, temp_end_date;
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

        IF unit_val = 'Binary' THEN
		SET total_rating = CASE 
			WHEN total_tasks >= rating0 THEN 0 
			ELSE 5 
		END;
		ELSE
		-- Normalized threshold rating
		SET total_rating = CASE
			WHEN total_tasks = 0 THEN 0
			WHEN r5 IS NULL OR r5 = 0 THEN 0
			ELSE LEAST(5, CEIL(total_tasks * 5.0 / r5))
		END;
		END IF;

        -- Update the achieved_number and achieved_rating in the site_kpis table
        UPDATE site_kpis
        SET achieved_number = total_tasks,
            achieved_rating = total_rating
        WHERE site_id = temp_site_id
          AND organisation_id = in_org_id
          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
          AND id = temp_id
          AND status = 1;

    END LOOP;

    CLOSE cur;
END");
        }

        /// <summary>
        /// Removes all six procedures, including any that existed before Up dropped and recreated
        /// them, so calls to them fail until Up runs again.
        /// </summary>
        public override void Down()
        {
            // The drops do not depend on one another, since no procedure calls another, so their
            // order does not matter.
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fac;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fir_released;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_fire_other;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_lost_time;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_incident_management_hospital_treatment;");
            Execute.Sql(@"DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");
        }
    }
}
