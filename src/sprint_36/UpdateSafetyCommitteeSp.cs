/*
 * Redefines the MySQL stored procedure sp_plantkpi_tasks and keeps its flow. The procedure reads
 * one config row's unit and thresholds, walks the matching active site_kpis rows with a cursor,
 * and counts each site's active tasks in that row's date window. It then rates each count from 0
 * to 5 and writes the count and rating back. Up changes the Binary rule so that r5 itself is the
 * target and rating0 only fixes the direction, and it resets the cursor flag after the config
 * lookup. Down reinstalls the single-direction Binary body without that reset.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_36;

/// <summary>
/// This number is larger than UpdatePlantKpiTasksStoredProcedure's number, so FluentMigrator
/// applies this redefinition after that one.
/// </summary>
[Migration(260225173000)]
public class UpdateSafetyCommitteeSp : Migration
{
    /// <summary>
    /// Only the stored definition changes: existing achieved_number and achieved_rating values stay
    /// as they are until the procedure is next called. Non-Binary units keep the capped normalized
    /// rating, CEIL(count × 5 / r5) up to 5, so r5 = 12 and 5 tasks give CEIL(2.08) = 3.
    /// </summary>
    public override void Up()
    {
        // CREATE PROCEDURE fails on an existing name, so whichever body is installed is dropped
        // first.
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");

        // The NOT FOUND handler also fires when the config SELECT ... INTO finds no active row,
        // which sets done to 1. The SET done = 0 before OPEN clears that, so a successful first
        // FETCH is not taken as the end of the cursor. In the Binary branch r5 is the target. With
        // rating0 = 0 and r5 = 10, 10 or more tasks rate 5 and 9 rate 0. With rating0 = 10 and r5
        // = 2, 2 or fewer rate 5 and 3 rate 0. Equal thresholds, or a NULL in either one, rate 0.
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

                    SET done = 0;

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

							-- Dual direction Binary logic (r5 must be reached)

							IF rating0 IS NULL OR r5 IS NULL THEN
								SET total_rating = 0;

							ELSEIF rating0 < r5 THEN
								-- ASCENDING (Higher is better)
								-- Give 5 only when r5 is reached or exceeded
								IF total_tasks >= r5 THEN
									SET total_rating = 5;
								ELSE
									SET total_rating = 0;
								END IF;

							ELSEIF rating0 > r5 THEN
								-- DESCENDING (Lower is better)
								-- Give 5 only when r5 is reached or crossed downward
								IF total_tasks <= r5 THEN
									SET total_rating = 5;
								ELSE
									SET total_rating = 0;
								END IF;

							ELSE
								-- rating0 = r5 (edge case)
								SET total_rating = 0;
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
    /// Reinstalls a body whose Binary rule compares the count against rating0 only: at or above
    /// rating0 it rates 0, and below it rates 5. With rating0 = 4, 3 tasks rate 5 and 4 rate 0. The
    /// normalized rule is unchanged; for example, r5 = 8 and 3 tasks give CEIL(1.875) = 2.
    /// </summary>
    public override void Down()
    {
        // Removes the body that Up installed so the CREATE below can reuse the name.
        Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_tasks;");

        // Each cursor row is updated by its own id together with the organisation, lookup, config
        // and status filters, so only that row changes, and only while it is still active. A task
        // counts when its created_on falls between start_date and one second before the day after
        // end_date. The check right after FETCH is the loop's only exit.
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
