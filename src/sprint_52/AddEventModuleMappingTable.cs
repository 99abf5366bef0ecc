/*
 * Creates a MySQL table that pairs an event name with an acm_module id, and drops it again on
 * rollback. Both statements use IF [NOT] EXISTS guards, so a repeated run or a rollback on a
 * missing table does not fail.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_52
{
    /// <summary>
    /// Creates the event_module_mapping table which maps event names
    /// to their respective acm_module entries.
    /// </summary>
    [Migration(260724010000)]
    public class AddEventModuleMappingTable : Migration
    {
        /// <summary>
        /// event_name is indexed but not unique, and acm_module_id has no foreign key, so one event
        /// name can map to several modules and the database does not check module ids.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS `event_module_mapping` (
                `id` INT(11) NOT NULL AUTO_INCREMENT,
                `event_name` VARCHAR(100) NOT NULL,
                `acm_module_id` INT(11) NOT NULL,
                `created_on` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                `created_by` INT(10) UNSIGNED DEFAULT NULL,
                `status` TINYINT(1) NOT NULL DEFAULT 1,
                PRIMARY KEY (`id`),
                INDEX `idx_event_name` (`event_name`)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS `event_module_mapping`;
        ");
        }
    }
}
