/*
 * Replaces the MySQL stored procedure sp_plantkpi_tasks, which recomputes achieved figures on site
 * KPI rows from task counts. For one organisation, KPI lookup and config, it reads the config's
 * unit and rating thresholds once. It then walks each active site_kpis row with a cursor and
 * counts that site's active tasks created within the row's date range, optionally limited to one
 * category. Each count becomes a 0 to 5 rating, and both values are written back to the same row.
 * Up installs a Binary rule that works in either direction, and Down reinstalls a Binary rule that
 * gives 5 only below rating0.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36;

/// <summary>
/// This number is larger than AddOrganisationDesignations' number, so FluentMigrator runs this
/// migration after that one.
/// </summary>
[Migration(260225103000)]
public class UpdatePlantKpiTasksStoredProcedure : Migration
{
    /// <summary>
    /// The Binary branch uses rating0 as the only threshold and uses r5 only to pick the direction.
    /// With rating0 = 10 and r5 = 2, rating0 is above r5, so lower is better: 8 tasks rate 5 and 12
    /// rate 0. With rating0 = 3 and r5 = 10, higher is better: 4 tasks rate 5 and 2 rate 0. A NULL
    /// rating0 rates 0. A NULL r5 makes the rating0 &gt; r5 test not true, so the higher-is-better
    /// branch applies.
    /// </summary>
    public override void Up()
    {
        // CREATE PROCEDURE fails if the name is already taken, so any existing definition is
        // removed first. IF EXISTS keeps this statement from failing on a database that has no
        // such procedure.
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");

        // Each row counts tasks whose created_on lies between start_date and one second before the
        // day after end_date, so a midnight end_date includes that whole day. A NULL
        // in_category_id counts every category. Non-Binary units rate CEIL(count × 5 / r5), capped
        // at 5: with r5 = 20, 7 tasks give 1.75, which rounds up to 2, and 30 tasks give 7.5,
        // which caps at 5. Zero tasks, or a NULL or zero r5, give 0. If no active config row is
        // found, unit_val stays NULL, the Binary test is not true, and every row rates 0.
        Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_tasks(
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

                    -- Config values
                    DECLARE unit_val VARCHAR(50);
                    DECLARE rating0 INT;
                    DECLARE r1 INT; 
                    DECLARE r2 INT; 
                    DECLARE r3 INT; 
                    DECLARE r4 INT; 
                    DECLARE r5 INT;

                    -- Cursor
                    DECLARE cur CURSOR FOR
                        SELECT id, site_id, start_date, end_date
                        FROM site_kpis
                        WHERE organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                          AND status = 1;

                    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                    -- Get config values
                    SELECT c.unit,
                           c.rating_0,
                           c.rating_1,
                           c.rating_2,
                           c.rating_3,
                           c.rating_4,
                           c.rating_5
                    INTO unit_val,
                         rating0,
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
                        INTO temp_id, temp_site_id, temp_start_date, temp_end_date;

                        IF done = 1 THEN
                            LEAVE site_loop;
                        END IF;

                        -- Calculate total tasks
                        SELECT IFNULL(COUNT(*), 0)
                        INTO total_tasks
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND (in_category_id IS NULL OR t.category_id = in_category_id)
                          AND t.site_id = temp_site_id
                          AND t.status = 1
                          AND t.created_on BETWEEN temp_start_date 
                              AND DATE_ADD(temp_end_date, INTERVAL 1 DAY) - INTERVAL 1 SECOND;

                        -- Rating Logic
                        IF unit_val = 'Binary' THEN
                            -- Dual direction Binary logic
                            
                            IF rating0 IS NULL THEN
                                SET total_rating = 0;
                            ELSEIF rating0 > r5 THEN
                                -- Lower is better
                                SET total_rating = CASE 
                                    WHEN total_tasks <= rating0 THEN 5 
                                    ELSE 0 
                                END;
                            ELSE
                                -- Higher is better
                                SET total_rating = CASE 
                                    WHEN total_tasks >= rating0 THEN 5 
                                    ELSE 0 
                                END;
                            END IF;
                        ELSE
                            -- Normalized threshold rating
                            SET total_rating = CASE
                                WHEN total_tasks = 0 THEN 0
                                WHEN r5 IS NULL OR r5 = 0 THEN 0
                                ELSE LEAST(5, CEIL(total_tasks * 5.0 / r5))
                            END;

                        END IF;

                        -- Update site_kpis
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
                END;");
    }

    /// <summary>
    /// Reinstalls the procedure with the same cursor, counting and normalized rating, but with a
    /// single-direction Binary rule. A count at or above rating0 rates 0 and anything below rates
    /// 5, so with rating0 = 3, 2 tasks rate 5 and 3 rate 0. A NULL rating0 makes the comparison not
    /// true, so every row rates 5.
    /// </summary>
    public override void Down()
    {
        // Removes the definition installed by Up so the CREATE below does not collide with the
        // existing name.
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");

        // MySQL requires the DECLAREs in this order: variables, then the cursor, then the handler.
        // The NOT FOUND handler sets done when the cursor runs out. The check right after FETCH is
        // the only way out of the LOOP, and it runs before the previous row's unchanged values
        // could be counted and written again.
        Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_tasks(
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

                    -- Config values
                    DECLARE unit_val VARCHAR(50);
                    DECLARE rating0 INT;
                    DECLARE r1 INT; 
                    DECLARE r2 INT; 
                    DECLARE r3 INT; 
                    DECLARE r4 INT; 
                    DECLARE r5 INT;

                    -- Cursor
                    DECLARE cur CURSOR FOR
                        SELECT id, site_id, start_date, end_date
                        FROM site_kpis
                        WHERE organisation_id = in_org_id
                          AND plant_kpi_master_lookup_id = in_plant_kpi_master_lookup_id
                          AND plant_kpi_master_config_id = in_plant_kpi_master_config_id
                          AND status = 1;

                    DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                    -- Get config values
                    SELECT c.unit,
                           c.rating_0,
                           c.rating_1,
                           c.rating_2,
                           c.rating_3,
                           c.rating_4,
                           c.rating_5
                    INTO unit_val,
                         rating0,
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
                        INTO temp_id, temp_site_id, temp_start_date, temp_end_date;

                        IF done = 1 THEN
                            LEAVE site_loop;
                        END IF;

                        -- Calculate total tasks
                        SELECT IFNULL(COUNT(*), 0)
                        INTO total_tasks
                        FROM tasks t
                        WHERE t.organisation_id = in_org_id
                          AND (in_category_id IS NULL OR t.category_id = in_category_id)
                          AND t.site_id = temp_site_id
                          AND t.status = 1
                          AND t.created_on BETWEEN temp_start_date 
                              AND DATE_ADD(temp_end_date, INTERVAL 1 DAY) - INTERVAL 1 SECOND;

                        -- Rating Logic
                        IF unit_val = 'Binary' THEN
                            SET total_rating = CASE 
                                WHEN total_tasks >= rating0 THEN 0 
                                ELSE 5 
                            END;
                        ELSE
                            SET total_rating = CASE
                                WHEN total_tasks = 0 THEN 0
                                WHEN r5 IS NULL OR r5 = 0 THEN 0
                                ELSE LEAST(5, CEIL(total_tasks * 5.0 / r5))
                            END;
                        END IF;

                        -- Update site_kpis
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
                END;");
    }
}
