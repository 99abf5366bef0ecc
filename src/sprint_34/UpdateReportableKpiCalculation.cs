/*
 * Replaces the MySQL stored procedure that grades each active site KPI by how many investigated
 * hospitalization-injury incidents it has. Up and Down each drop the procedure and create it
 * again, so the body in force is the one from the last step run. The Up body walks a cursor over
 * the site_kpis rows for one organisation, lookup id and config id. For each row it counts
 * matching incidents inside the row's date window, maps the count to a 0 to 5 rating using six
 * thresholds from plant_kpi_master_config, and writes the count and rating back to that row.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    /// <summary>
    /// Its version sorts between the other two sprint_34 migrations, and FluentMigrator applies
    /// migrations in ascending version order, so it runs after the ppe_issue_attachments enum
    /// change and before the is_reportable column.
    /// </summary>
    [Migration(251218121500)]
    public class UpdateReportableKpiCalculation : Migration
    {
        /// <summary>
        /// The new body also reads the config's unit along with the thresholds. A unit of 'Binary'
        /// gives 0 when the count reaches rating_0 and 5 otherwise. Any other unit, including NULL
        /// when no config row matches, uses descending thresholds compared with &gt;= when rating_0
        /// &gt; rating_5, and ascending thresholds compared with &lt;= otherwise, which includes
        /// equal ends. Example, ascending 0,1,2,3,4,5 and a count of 3: &lt;= 0, &lt;= 1 and &lt;=
        /// 2 fail and &lt;= 3 holds, giving 3. With no config row every threshold stays 0, so zero
        /// incidents rate 0 and one or more rate 5.
        /// </summary>
        public override void Up()
        {
            // CREATE PROCEDURE fails when a procedure of the same name exists, so the old one is
            // dropped first; IF EXISTS lets this step run on a database that lacks it.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_injury_hospitalization_case;");

            // Any SELECT ... INTO that returns no row also fires the NOT FOUND handler. A missing
            // category or config row would therefore leave done at 1 and stop the loop before its
            // first site, and the SET done = 0 before OPEN cur clears that. A missing category
            // leaves hosp_injury_cat_id at 0. COUNT(DISTINCT i.id) keeps an incident with several
            // matching investigation or category-site rows from counting more than once. The
            // window runs from midnight on start_date to 23:59:59 on end_date, so the time parts
            // of those columns are ignored.
            Execute.Sql(@"
        CREATE PROCEDURE sp_plantkpi_injury_hospitalization_case(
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
            DECLARE hosp_injury_cat_id INT DEFAULT 0;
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

            -- get investigation category id
            SELECT ic.id
            INTO hosp_injury_cat_id
            FROM incident_management_investigation_category ic
            WHERE ic.category_name = 'Injury - Hospitalization Investigation Report'
                AND ic.organisation_id = in_org_id
                AND ic.status = 1
            LIMIT 1;

            -- fetch rating thresholds from plant_kpi_master_config
            SELECT c.unit, c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
            INTO unit_val, rating_0, rating_1, rating_2, rating_3, rating_4, rating_5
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

                -- count distinct investigated hospitalization injury incidents
                SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                INTO total_investigated_incidents
                FROM incident_management_incidents i
                JOIN incident_management_investigation inv
                    ON inv.incident_id = i.id
                JOIN incident_management_investigation_category_sites ics
                    ON ics.category_id = inv.investigation_category_id
                WHERE i.organisation_id = in_org_id
                    AND i.site_id = temp_site_id
                    AND inv.investigation_category_id = hosp_injury_cat_id
                    AND ics.site_id = temp_site_id
                    AND i.status = 1
                    AND inv.status = 1
                    AND ics.status = 1
                    AND i.created_on BETWEEN
                        CONCAT(DATE(temp_start_date), ' 00:00:00')
                    AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                -- compute achieved_rating using rating_0..rating_5 (0..5)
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
        /// Down restores a body that reads only the six thresholds, skips the unit, and always
        /// grades in ascending order: a count at or below rating_0 gives 0, at or below rating_1
        /// gives 1, and so on, with anything above rating_4 giving 5. Incident counting and the
        /// site_kpis update read the same as in Up. Example with thresholds 5,4,3,2,1,0 and a count
        /// of 3: Up's body gives 2, because 3 &gt;= 3 is its first match. This body gives 0,
        /// because 3 &lt;= rating_0 of 5 already holds.
        /// </summary>
        public override void Down()
        {
            // Up has left its own procedure under this name, so it must be dropped before the
            // create below can succeed.
            Execute.Sql("DROP PROCEDURE IF EXISTS sp_plantkpi_injury_hospitalization_case;");

            // The restored body keeps the same four IN parameters as Up's, so callers need no
            // change whichever version is in place.
            Execute.Sql(@"
        CREATE PROCEDURE sp_plantkpi_injury_hospitalization_case(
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
            DECLARE hosp_injury_cat_id INT DEFAULT 0;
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

            -- get investigation category id
            SELECT ic.id
            INTO hosp_injury_cat_id
            FROM incident_management_investigation_category ic
            WHERE ic.category_name = 'Injury - Hospitalization Investigation Report'
                AND ic.organisation_id = in_org_id
                AND ic.status = 1
            LIMIT 1;

            -- fetch rating thresholds from plant_kpi_master_config
            SELECT c.rating_0, c.rating_1, c.rating_2, c.rating_3, c.rating_4, c.rating_5
            INTO rating_0, rating_1, rating_2, rating_3, rating_4, rating_5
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

                -- count distinct investigated hospitalization injury incidents
                SELECT IFNULL(COUNT(DISTINCT i.id), 0)
                INTO total_investigated_incidents
                FROM incident_management_incidents i
                JOIN incident_management_investigation inv
                    ON inv.incident_id = i.id
                JOIN incident_management_investigation_category_sites ics
                    ON ics.category_id = inv.investigation_category_id
                WHERE i.organisation_id = in_org_id
                    AND i.site_id = temp_site_id
                    AND inv.investigation_category_id = hosp_injury_cat_id
                    AND ics.site_id = temp_site_id
                    AND i.status = 1
                    AND inv.status = 1
                    AND ics.status = 1
                    AND i.created_on BETWEEN
                        CONCAT(DATE(temp_start_date), ' 00:00:00')
                    AND CONCAT(DATE(temp_end_date), ' 23:59:59');

                -- compute achieved_rating (ASCENDING ORDER)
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
}
