/*
 * Replaces the stored procedure sp_plantkpi_non_reportable_accidents, which walks the site_kpis
 * rows with status 1 for one organisation, lookup id and config id. For each row it counts that
 * site's Injury incidents with is_reportable = 0 and status 1 created within the row's date span,
 * turns the count into a 0 to 5 rating from the config thresholds, and writes both values back to
 * the same row. Up and Down each drop the procedure and then create a complete definition, so
 * exactly one definition exists after either direction. Up's definition also leaves out incidents
 * in the organisation's reject status.
 */
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35;

/// <summary>
/// FluentMigrator applies pending migrations in ascending order of this version number and records
/// the number once Up succeeds, so Up is not run again on the same database. Because this number is
/// higher than the reportable-accidents migration's, that one runs first.
/// TransactionBehavior.Default leaves transaction handling to the runner's configured default.
/// </summary>
[Migration(260112112501, TransactionBehavior.Default)]
public class UpdateNonReportableAccidentsStoredProcedure : Migration
{
    /// <summary>
    /// The count inside the procedure keeps incidents of the organisation and of the cursor row's
    /// site that have the Injury category id, is_reportable = 0, status = 1 and a status_id other
    /// than the reject status. If the organisation has no status-1 status named reject or rejected
    /// (compared in lower case), reject_status_id stays NULL and nothing is excluded on that
    /// ground. If one exists, an incident whose status_id is NULL is also left out, because the !=
    /// comparison yields NULL. The window runs from midnight of start_date's day to 23:59:59 of
    /// end_date's day, so the time parts of both bounds are ignored.
    /// </summary>
    public override void Up()
    {
        // Dropping with IF EXISTS first lets the CREATE below succeed whether or not the procedure
        // is already defined. It also lets this step run on a database where the procedure never
        // existed without raising an error.
        Execute.Sql(@"DROP PROCEDURE 
                        IF EXISTS sp_plantkpi_non_reportable_accidents;");

        // Three single-row lookups run before the cursor opens: the reject status id, the Injury
        // category id, and the config's unit with rating_0 to rating_5, each with LIMIT 1. A
        // lookup that matches no row leaves its variables at their declared defaults (category id
        // 0, ratings 0, unit NULL), so the count then matches only category_id 0. It also fires
        // the NOT FOUND handler and sets done to 1. SET done = 0 before OPEN cur clears that flag;
        // without it, the loop would leave after the first FETCH without updating any row.
        Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_non_reportable_accidents(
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

                            -- count distinct non-reportable Injury incidents
                            SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                            INTO total_investigated_incidents
                            FROM incident_management_incidents i
                            WHERE i.organisation_id = in_org_id
                              AND i.site_id = temp_site_id
                              AND i.category_id = injury_incident_cat_id
                              AND i.is_reportable = 0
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
    /// Down recreates the procedure with the same name, four parameters, cursor, Injury and config
    /// lookups and rating rules, but without the reject-status lookup. Its count therefore includes
    /// rejected incidents and incidents with a NULL status_id, as long as they are Injury,
    /// non-reportable, status 1 and inside the date window. Running the procedure after a rollback
    /// can therefore raise achieved_number for sites that have such incidents, and can move their
    /// rating with it.
    /// </summary>
    public override void Down()
    {
        // The same IF EXISTS drop as in Up removes the definition Up created, so the CREATE below
        // does not fail on an existing procedure. After each count, the UPDATE matches the cursor
        // row's id together with the organisation, lookup, config and status filters. It therefore
        // writes only that row, and writes nothing if the row no longer meets those filters. Each
        // call overwrites achieved_number and achieved_rating, so repeating it on unchanged data
        // gives the same values.
        Execute.Sql(@"DROP PROCEDURE 
                         IF EXISTS sp_plantkpi_non_reportable_accidents;");

        // A unit of 'Binary' gives 0 once the count reaches rating_0 and 5 otherwise; with
        // rating_0 = 1, a count of 0 gives 5 and a count of 2 gives 0. Any other unit, including
        // NULL from a missing config row, uses all six thresholds. If rating_0 > rating_5, the
        // first threshold the count meets or exceeds sets the rating, so thresholds 5,4,3,2,1,0
        // and a count of 3 give 2. Otherwise the first threshold the count does not exceed sets
        // it, so 0,1,2,3,4,5 and a count of 3 give 3, and a count of 7 gives 5. With all
        // thresholds 0, a count of 0 gives 0 and any higher count gives 5.
        Execute.Sql(@"CREATE PROCEDURE sp_plantkpi_non_reportable_accidents(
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
                              AND i.is_reportable = 0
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
