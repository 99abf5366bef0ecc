/*
 * Holds two MySQL migrations. The first removes the injured-details table along with its foreign
 * key to incidents and its index, and its Down rebuilds them. The second adds a
 * 'FinalReportReleased' incident status to each organisation that already has statuses.
 * FluentMigrator applies migrations in ascending version order, so the table drop runs before the
 * status insert.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250903111030)]
    public class DropIncidentManagementInjuredDetailsTable : Migration
    {
        /// <summary>
        /// Drops the foreign key before the index because InnoDB will not drop an index that a
        /// foreign key still needs. Only the table drop carries IF EXISTS, so the first two
        /// statements fail when the key or index is already gone.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
                        -- Drop FK and index (if they exist), then drop the table
                        ALTER TABLE `incident_management_injured_details` 
                            DROP FOREIGN KEY `fk_injured_details_to_incidents`;
                
                        DROP INDEX `idx_injured_details_incident_id`
                            ON `incident_management_injured_details`;

                        DROP TABLE IF EXISTS `incident_management_injured_details`;
                    ");
        }

        public override void Down()
        {
            // Recreates the table with plain varchar columns first, then narrows
            // injured_person_user_type and gender to ENUMs. The inline foreign key needs
            // incident_management_incidents to exist. The rows removed by Up are not brought back.
            Execute.Sql(@"
                            CREATE TABLE `incident_management_injured_details` (
                              `id` int(11) NOT NULL AUTO_INCREMENT,
                              `incident_id` int(11) NOT NULL,
                              `injured_person_user_type` varchar(50) NOT NULL,
                              `injured_happened_shift` varchar(50) DEFAULT NULL,
                              `user_id` int(11) DEFAULT NULL,
                              `company_name` varchar(255) DEFAULT NULL,
                              `person_name` varchar(255) DEFAULT NULL,
                              `gender` varchar(10) DEFAULT NULL,
                              `age` int(11) DEFAULT NULL,
                              `years_of_experience` int(11) DEFAULT NULL,
                              `years_in_the_process` int(11) DEFAULT NULL,
                              `status` tinyint(3) unsigned NOT NULL DEFAULT 1,
                              `created_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
                              `created_by` int(11) DEFAULT NULL,
                              `modified_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
                              `modified_by` int(11) DEFAULT NULL,
                              PRIMARY KEY (`id`),
                              KEY `idx_injured_details_incident_id` (`incident_id`),
                              CONSTRAINT `fk_injured_details_to_incidents` FOREIGN KEY (`incident_id`) REFERENCES `incident_management_incidents` (`id`)
                            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;

                            -- MySQL ENUM conversion (as in your original Up)
                            ALTER TABLE `incident_management_injured_details`
                              MODIFY COLUMN `injured_person_user_type` ENUM('Employee', 'Contractor', 'Visitor') NOT NULL DEFAULT 'Employee',
                              MODIFY COLUMN `gender` ENUM('Male', 'Female') NULL;
                        ");
        }
    }
    [Migration(250903201500)]
    public class AddNewIncidentManagementStatus : Migration
    {
        public override void Up()
        {
            // Groups by organisation, so each organisation with at least one status row gets one
            // new row placed after its highest position; for example, an organisation whose
            // positions reach 7 gets position 8. NOT EXISTS skips organisations that already have
            // the name, so a rerun adds nothing. Organisations with no status rows at all get no
            // row.
            Execute.Sql(@"
                INSERT INTO incident_management_incident_statuses
                    (name, past_tense_name, position, organisation_id, created_on, modified_on, created_by, modified_by, status)
                SELECT 
                    'FinalReportReleased' AS name,
                    'Final Report Released' AS past_tense_name,
                    COALESCE(MAX(position), 0) + 1 AS position,
                    organisation_id,
                    NOW() AS created_on,
                    NOW() AS modified_on,
                    1 AS created_by,
                    1 AS modified_by,
                    1 AS status
                FROM incident_management_incident_statuses i
                WHERE NOT EXISTS (
                    SELECT 1
                    FROM incident_management_incident_statuses x
                    WHERE x.organisation_id = i.organisation_id
                      AND x.name = 'FinalReportReleased'
                )
                GROUP BY organisation_id;
            ");
        }

        public override void Down()
        {
            // Deletes every row with this name in every organisation, including any that existed
            // before Up ran.
            Execute.Sql(@"
                DELETE FROM incident_management_incident_statuses
                WHERE name = 'FinalReportReleased';
            ");
        }
    }
}
