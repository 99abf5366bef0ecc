/*
 * Replaces the MySQL stored procedure sp_employeekpi_incidents_category123, which recomputes
 * per-user KPI figures from incidents the user created that carry an investigation in one named
 * investigation category. Up drops and recreates it with three additions: a lookup of the
 * organisation's reject status, a filter that leaves rejected incidents out, and a reset of the
 * loop flag after the lookups. Down drops and recreates it without those. In both bodies a cursor
 * walks the active user_kpis rows for one organisation, KPI lookup and KPI config, counts matching
 * incidents per row, and writes achieved_number and a rating from 0 to 5 back to that row.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    /// <summary>
    /// FluentMigrator version key. It is the highest of the three in this folder, so this migration
    /// is applied after the other two and rolled back before them.
    /// </summary>
    [Migration(260112154300)]
    public class UpdateEmployeeKpiIncidentCategoryProcedure : Migration
    {
        /// <summary>
        /// The reject status is the first active status of the organisation whose lower-cased name
        /// is 'reject' or 'rejected'. When none exists, reject_status_id keeps its NULL default and
        /// no incident is excluded by status. When one exists, an incident with a NULL status_id is
        /// excluded as well, because != against it gives NULL. Either lookup finding no row fires
        /// the NOT FOUND handler, so done is set back to 0 before OPEN. Without that reset, the
        /// first IF done would end the loop and no KPI row would be updated.
        /// </summary>
        public override void Up()
        {
            // IF EXISTS lets the drop succeed when the procedure is absent. It has to precede the
            // CREATE below, which fails on an existing name.
            Execute.Sql(@"DROP PROCEDURE 
                                IF EXISTS sp_employeekpi_incidents_category123;");

            // in_category_id is accepted but never read. The investigation category comes from the
            // organisation's first active row named exactly 'Injury - Hospitalization
            // Investigation Report'. If there is none, hosp_injury_cat_id stays NULL, the equality
            // test matches nothing, and every user gets 0. The count joins incidents to their
            // active investigations and uses COUNT(DISTINCT i.id), so an incident with two
            // matching investigations still counts once. Only incidents created by the KPI's own
            // user, at one of that user's incident_sites, are counted; departments play no part
            // here.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_category123(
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
                                DECLARE hosp_injury_cat_id INT;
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

                                -- Get Investigation Category ID
                                SELECT ic.id
                                INTO hosp_injury_cat_id
                                FROM incident_management_investigation_category ic
                                WHERE ic.category_name = 
                                        'Injury - Hospitalization Investigation Report'
                                  AND ic.organisation_id = in_org_id
                                  AND ic.status = 1
                                LIMIT 1;

                                SET done = 0;
                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, 
                                                   temp_start_date, temp_end_date;

                                    IF done THEN
                                        LEAVE user_loop;
                                    END IF;

                                    -- Count incidents using Investigation table
                                    SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                                    INTO total_incidents
                                    FROM incident_management_incidents i
                                    JOIN incident_management_investigation inv 
                                        ON inv.incident_id = i.id
                                    WHERE 
                                        i.created_by = temp_user_id
                                        AND i.organisation_id = in_org_id
                                        AND i.status = 1
                                        AND (reject_status_id IS NULL 
                                        OR i.status_id != reject_status_id)
                                        AND inv.status = 1
                                        AND inv.investigation_category_id = hosp_injury_cat_id
                                        AND i.site_id IN (
                                            SELECT incident_location_id
                                            FROM incident_sites
                                            WHERE user_id = temp_user_id
                                        )
                                        AND i.created_on BETWEEN 
                                            CONCAT(DATE(temp_start_date), ' 00:00:00') AND 
                                            CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- Update KPIs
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
        /// Rolls back to the body without three things: the reject status lookup, the status_id
        /// filter and the reset of done before OPEN. Incidents in a reject status therefore count
        /// again. The investigation category lookup, the join, the site and whole-day date filters
        /// and the rating formula are the same as in Up.
        /// </summary>
        public override void Down()
        {
            // Drops the Up version first so the name is free for the CREATE below. IF EXISTS keeps
            // the step from failing when the procedure is absent.
            Execute.Sql(@"DROP PROCEDURE 
                                IF EXISTS sp_employeekpi_incidents_category123;");

            // The created_on range is widened to whole days. DATE() drops the time part, then the
            // start gets 00:00:00 and the end gets 23:59:59. A KPI starting at 14:30 and ending at
            // 09:00 therefore covers the start day from midnight through the last second of the
            // end day. The rating is (count / target) * 5 in decimal division, capped at 5 by
            // LEAST, and 0 for a NULL or zero target. For example, 2 incidents against a target of
            // 4 gives 2.5, and 5 against 2 gives 12.5, stored as 5.
            Execute.Sql(@"CREATE PROCEDURE sp_employeekpi_incidents_category123(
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
                                DECLARE hosp_injury_cat_id INT;

                                DECLARE cur CURSOR FOR
                                    SELECT id, user_id, expected_numbers, start_date, end_date
                                    FROM user_kpis
                                    WHERE organisation_id = in_org_id
                                      AND user_kpi_master_lookup_id = in_user_kpi_master_lookup_id
                                      AND user_kpi_master_config_id = in_user_kpi_master_config_id
                                      AND status = 1;

                                DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

                                -- Get Investigation Category ID
                                SELECT ic.id
                                INTO hosp_injury_cat_id
                                FROM incident_management_investigation_category ic
                                WHERE ic.category_name =
                                        'Injury - Hospitalization Investigation Report'
                                  AND ic.organisation_id = in_org_id
                                  AND ic.status = 1
                                LIMIT 1;

                                OPEN cur;

                                user_loop: LOOP
                                    FETCH cur INTO temp_id, temp_user_id, temp_expected_numbers, 
                                                   temp_start_date, temp_end_date;

                                    IF done THEN
                                        LEAVE user_loop;
                                    END IF;

                                    -- Count incidents using Investigation table
                                    SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                                    INTO total_incidents
                                    FROM incident_management_incidents i
                                    JOIN incident_management_investigation inv 
                                        ON inv.incident_id = i.id
                                    WHERE 
                                        i.created_by = temp_user_id
                                        AND i.organisation_id = in_org_id
                                        AND i.status = 1
                                        AND inv.status = 1
                                        AND inv.investigation_category_id = hosp_injury_cat_id
                                        AND i.site_id IN (
                                            SELECT incident_location_id
                                            FROM incident_sites
                                            WHERE user_id = temp_user_id
                                        )
                                        AND i.created_on BETWEEN 
                                            CONCAT(DATE(temp_start_date), ' 00:00:00') AND 
                                            CONCAT(DATE(temp_end_date), ' 23:59:59');

                                    -- Update KPIs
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
