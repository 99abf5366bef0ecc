/*
 * Replaces the MySQL stored procedure sp_employeekpi_incidents_fire_accident, which recomputes
 * per-user KPI figures from fire-category incidents. Up drops and recreates it with a lookup of
 * the organisation's reject status and a filter that leaves rejected incidents out of the count.
 * Down drops and recreates it without that lookup and filter. In both bodies a cursor walks the
 * active user_kpis rows for one organisation, KPI lookup and KPI config, counts each user's
 * matching incidents, and writes achieved_number and a rating from 0 to 5 back to the same row.
 * Each step drops the procedure before creating it, so the name is free when CREATE PROCEDURE
 * runs.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    /// <summary>
    /// FluentMigrator orders and records migrations by this version number. It is above the
    /// plant-KPI fire procedure migration's version and below the investigation-category
    /// migration's version in this folder. So this one is applied between those two and rolled back
    /// between them in reverse order.
    /// </summary>
    [Migration(260112152200)]
    public class UpdateEmployeeKpiFirIncidentProcedure : Migration
    {
        /// <summary>
        /// The new body differs from the Down body only in its reject handling. The reject status
        /// is the first active status of the organisation whose lower-cased name is 'reject' or
        /// 'rejected'. When such a status exists, an incident is counted only if its status_id
        /// differs from it. An incident whose status_id is NULL is then left out too, because !=
        /// against a value gives NULL. When no such status exists, reject_status_id keeps its NULL
        /// default, the IS NULL branch is true for every incident, and the count equals the one
        /// under Down.
        /// </summary>
        public override void Up()
        {
            // DROP PROCEDURE IF EXISTS succeeds whether or not the procedure is present, so Up
            // also works on a database where the earlier definition was never created. It has to
            // run before the CREATE below, which fails on a name that already exists. The two
            // statements are separate Execute.Sql calls, so a call to the procedure made between
            // them finds no procedure.
            Execute.Sql(@"DROP PROCEDURE 
                        IF EXISTS sp_employeekpi_incidents_fire_accident;");

            // in_category_id is ignored. The category comes from a single row whose name is
            // exactly 'Fire and others'. If that row is missing, fire_category_id stays NULL, the
            // category filter matches nothing, and every user gets 0. The NOT FOUND handler also
            // catches an empty lookup, so done is reset to 0 before the cursor opens. The reject
            // and category lookups run once, before the
            // cursor. An incident counts only if its department is one of the user's active
            // departments and its site is one of the user's incident_sites. Here created_on is
            // compared with the raw start and end datetimes, with no widening to whole days. In
            // the rating, a zero or NULL target gives 0, which avoids division by zero. Otherwise
            // MySQL uses decimal division, so 3 incidents against a target of 4 gives 3.75, and
            // this is capped at 5. The result is stored into achieved_rating with that column's
            // type.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_fire_accident(
                                IN in_org_id INT,
                                IN in_user_kpi_master_lookup_id INT,
                                IN in_category_id INT,
                                IN in_user_kpi_master_config_id INT
                            )
                            BEGIN
                                DECLARE done INT DEFAULT 0;
                                DECLARE temp_id INT;
                                DECLARE temp_user_id INT;
                                DECLARE temp_expected_numbers INT;
                                DECLARE temp_start_date DATETIME;
                                DECLARE temp_end_date DATETIME;

                                DECLARE total_incidents INT;
                                DECLARE fire_category_id INT;
                                DECLARE reject_status_id INT DEFAULT NULL;

                                DECLARE cur CURSOR FOR 
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                      AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                      AND user_kpi_master_config_id = in_user_kpi_master_config_id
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

                                -- Get Fire and Others category ID
                                SELECT id
                                INTO fire_category_id
                                FROM incident_management_incident_categories
                                WHERE category_name = 'Fire and others'
                                  AND organisation_id = in_org_id
                                  AND status = 1
                                LIMIT 1;

                                SET done = 0;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, 
                                                   temp_start_date, temp_end_date;

                                    IF done THEN 
                                        LEAVE user_loop;
                                    END IF;

                                    -- Count incidents
                                    SELECT COUNT(*)
                                    INTO total_incidents
                                    FROM incident_management_incidents i
                                    WHERE 
                                        i.organisation_id = in_org_id
                                        AND i.status = 1
                                        AND i.category_id = fire_category_id
                                        AND (reject_status_id IS NULL 
                                        OR i.status_id != reject_status_id)
                                        AND i.department_id IN (
                                            SELECT department_id
                                            FROM user_departments
                                            WHERE user_id = temp_user_id
                                              AND organisation_id = in_org_id
                                              AND status = 1
                                        )
                                        AND i.site_id IN (
                                            SELECT incident_location_id
                                            FROM incident_sites
                                            WHERE user_id = temp_user_id
                                        )
                                        AND i.created_on BETWEEN temp_start_date AND temp_end_date;

                                    -- Update KPI values
                                    UPDATE user_kpis
                                    SET 
                                        achieved_number = total_incidents,
                                        achieved_rating = CASE
                                            WHEN temp_expected_numbers IS NULL 
                                                        OR temp_expected_numbers = 0
                                                THEN 0
                                            ELSE LEAST(5, 
                                                        (total_incidents / temp_expected_numbers) * 5)
                                        END
                                    WHERE 
                                        id = temp_id
                                        AND user_id = temp_user_id
                                        AND organisation_id = in_org_id
                                        AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                        AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                        AND status = 1;  

                                END LOOP;

                                CLOSE cur;
                            END;
        ");
        }

        /// <summary>
        /// Rolls back to the body without reject handling. The status lookup, its variable and the
        /// status_id filter are gone, so incidents in a reject status count toward achieved_number
        /// and the rating again. Every other step matches Up: the same cursor, the same 'Fire and
        /// others' lookup followed by the reset of done, the same department, site and raw datetime
        /// filters, and the same capped rating.
        /// </summary>
        public override void Down()
        {
            // Removes the Up version first so the CREATE below can reuse the name. IF EXISTS keeps
            // the rollback from failing when the procedure is not present.
            Execute.Sql(@"DROP PROCEDURE 
                                IF EXISTS sp_employeekpi_incidents_fire_accident;");

            // Each pass of user_loop fetches one KPI row, counts that user's incidents with
            // COUNT(*), and updates the same row before the next FETCH. COUNT(*) yields 0 rather
            // than NULL when nothing matches. The IF done check right after FETCH stops the loop
            // once the cursor is exhausted, before the last row's values, still held in the
            // variables, are used a second time. The UPDATE repeats the cursor's organisation,
            // lookup, config and status conditions alongside id, so it writes only rows that pass
            // the cursor's filter. On the cap: 6 incidents against a target of 2 gives 15, which
            // LEAST reduces to 5.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_fire_accident(
                                IN in_org_id INT,
                                IN in_user_kpi_master_lookup_id INT,
                                IN in_category_id INT,
                                IN in_user_kpi_master_config_id INT
                            )
                            BEGIN
                                DECLARE done INT DEFAULT 0;
                                DECLARE temp_id INT;
                                DECLARE temp_user_id INT;
                                DECLARE temp_expected_numbers INT;
                                DECLARE temp_start_date DATETIME;
                                DECLARE temp_end_date DATETIME;

                                DECLARE total_incidents INT;
                                DECLARE fire_category_id INT;

                                DECLARE cur CURSOR FOR 
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                      AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                      AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- Get Fire and Others category ID
                                SELECT id
                                INTO fire_category_id
                                FROM incident_management_incident_categories
                                WHERE category_name = 'Fire and others'
                                  AND organisation_id = in_org_id
                                  AND status = 1
                                LIMIT 1;

                                SET done = 0;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, 
                                                   temp_start_date, temp_end_date;

                                    IF done THEN 
                                        LEAVE user_loop;
                                    END IF;

                                    -- Count incidents 
                                    SELECT COUNT(*)
                                    INTO total_incidents
                                    FROM incident_management_incidents i
                                    WHERE 
                                        i.organisation_id = in_org_id
                                        AND i.status = 1
                                        AND i.category_id = fire_category_id
                                        AND i.department_id IN (
                                            SELECT department_id
                                            FROM user_departments
                                            WHERE user_id = temp_user_id
                                              AND organisation_id = in_org_id
                                              AND status = 1
                                        )
                                        AND i.site_id IN (
                                            SELECT incident_location_id
                                            FROM incident_sites
                                            WHERE user_id = temp_user_id
                                        )
                                        AND i.created_on BETWEEN temp_start_date AND temp_end_date;

                                    -- Update KPI values
                                    UPDATE user_kpis
                                    SET 
                                        achieved_number = total_incidents,
                                        achieved_rating = CASE
                                            WHEN temp_expected_numbers IS NULL 
                                                       OR temp_expected_numbers = 0
                                                THEN 0
                                            ELSE LEAST(5, 
                                                       (total_incidents / temp_expected_numbers) * 5)
                                        END
                                    WHERE 
                                        id = temp_id
                                        AND user_id = temp_user_id
                                        AND organisation_id = in_org_id
                                        AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                        AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                        AND status = 1;  

                                END LOOP;

                                CLOSE cur;
                            END;
        ");
        }
    }
}
