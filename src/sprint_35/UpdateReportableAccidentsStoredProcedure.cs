/*
 * Redefines the stored procedure sp_plantkpi_reportable_accidents, which rates each site_kpis row
 * with status 1 for one organisation, lookup id and config id. The rating is based on how many
 * Injury incidents with is_reportable = 1 and status 1 that row's site logged within the row's
 * date span. Up and Down each drop the procedure and create it anew, so only one definition exists
 * after either direction. Up's definition skips incidents in the organisation's reject status,
 * while Down's counts them. The count and the derived 0 to 5 rating are written to achieved_number
 * and achieved_rating on the same row.
 */
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35;

/// <summary>
/// FluentMigrator runs migrations in ascending version order. This number is lower than the
/// non-reportable-accidents migration's, so this procedure is replaced first when both are pending.
/// The runner records the version after Up succeeds and skips it on later runs.
/// TransactionBehavior.Default uses whatever transaction mode the runner is configured with.
/// </summary>
[Migration(260112112300, TransactionBehavior.Default)]
public class UpdateReportableAccidentsStoredProcedure : Migration
{
    /// <summary>
    /// Inside the new definition, an incident is counted when it belongs to the organisation and
    /// the cursor row's site, carries the Injury category id, has is_reportable = 1 and status = 1,
    /// and its status_id differs from the reject status. The reject status is any status-1 status
    /// whose lower-cased name is reject or rejected. If none exists, the variable stays NULL and
    /// the test passes for every incident. If one does exist, an incident with a NULL status_id
    /// fails the != test and is not counted. Dates are compared from 00:00:00 on start_date's day
    /// through 23:59:59 on end_date's day.
    /// </summary>
    public override void Up()
    {
        // Dropping with IF EXISTS before creating allows the CREATE below to succeed whether the
        // procedure is already present or has never been defined.
        Execute.Sql(@"DROP PROCEDURE 
                        IF EXISTS sp_plantkpi_reportable_accidents;");

        // Before the cursor opens, the procedure reads the reject status id, the Injury category
        // id, and the config's unit and six thresholds, each limited to one row. A lookup that
        // finds nothing leaves its variables at their defaults: reject id NULL, category id 0,
        // thresholds 0 and unit NULL. It also triggers the CONTINUE handler for NOT FOUND, which
        // sets done to 1. Resetting done to 0 just before OPEN cur means only an exhausted cursor
        // ends site_loop; otherwise a missing lookup row would stop the loop after the first fetch
        // without updating anything.
        Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_reportable_accidents(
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
                        DECLARE reject_status_id INT DEFAULT NULL;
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

                        -- Get reject status ID
                        SELECT id
                        INTO reject_status_id
                        FROM incident_management_incident_statuses
                        WHERE organisation_id = in_org_id
                          AND (LOWER(name) = 'reject' OR LOWER(name) = 'rejected')
                          AND status = 1
                        LIMIT 1;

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
                            FETCH cur INTO temp_id, temp_site_id, 
                                           temp_start_date, temp_end_date;
                            IF done THEN
                                LEAVE site_loop;
                            END IF;

                            -- count distinct reportable Injury incidents (excluding rejected)
                            SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                            INTO total_investigated_incidents
                            FROM incident_management_incidents i
                            WHERE i.organisation_id = in_org_id
                              AND i.site_id = temp_site_id
                              AND i.category_id = injury_incident_cat_id
                              AND i.is_reportable = 1
                              AND i.status = 1
                              AND (reject_status_id IS NULL OR i.status_id != reject_status_id)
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
    /// Down rebuilds the procedure with the same signature, cursor, lookups, rating rules and
    /// per-row update, but without the reject-status lookup. Its count therefore includes rejected
    /// Injury incidents and those with a NULL status_id, provided they are reportable, status 1 and
    /// within the window. Callers need no change in either direction, because the name and
    /// parameter list stay the same.
    /// </summary>
    public override void Down()
    {
		// The IF EXISTS drop removes the procedure Up created, so the CREATE that follows does not
		// collide with it. Each pass then updates only the site_kpis row fetched by the cursor. It
		// matches by id and also requires the same organisation, lookup, config and status 1, so a
		// row that no longer meets those filters is left untouched. Rerunning the procedure
		// overwrites achieved_number and achieved_rating, so repeated calls on unchanged data
		// store the same values.
		Execute.Sql(@"DROP PROCEDURE 
                        IF EXISTS sp_plantkpi_reportable_accidents;");

        // The rating uses the same rules in both definitions. With unit 'Binary' and rating_0 = 3,
        // a count of 3 gives 0 and a count of 2 gives 5. For other units, rating_0 > rating_5
        // selects the descending checks: thresholds 10,8,6,4,2,0 and a count of 5 fail at 10, 8
        // and 6 and pass at 4, giving 3. Otherwise the ascending checks run: thresholds
        // 0,2,4,6,8,10 and a count of 5 first fit under 6, giving 3, while a count of 11 gives 5.
        // Equal rating_0 and rating_5 also take the ascending branch.
        Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_reportable_accidents(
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
}
