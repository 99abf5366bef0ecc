/*
 * Creates the schema for action trackers: the action_trackers table plus two child tables,
 * action_trackers_assignees and action_tracker_checks, each keyed back to a tracker row and to an
 * organisation. Up must create action_trackers first because both child tables declare foreign
 * keys to it, and Down reverses that by dropping the children before the parent. Every foreign key
 * uses NO ACTION, so a referenced organisation, site, tracker or user cannot be deleted while rows
 * point at it. The referenced tables organisations, incident_locations and users must already
 * exist when Up runs.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

/// <summary>
/// FluentMigrator applies migrations in ascending version order; this value is above
/// CreateFirModuleAndTables and below InsertActionTrackerModule, so it runs between them.
/// </summary>
[Migration(260410887395)]
public class AddActionTrackerTables : Migration
{
    /// <summary>
    /// In action_trackers, status defaults to 1, is_parent to 0 and parent_task_id to NULL, so a
    /// row inserted without them is an active tracker that is neither a parent nor attached to one;
    /// due_date and priority may stay NULL.
    /// </summary>
    public override void Up()
    {
        // Action Trackers
        Execute.Sql(@"
            CREATE TABLE `action_trackers` (
              `id` int(10) unsigned NOT NULL AUTO_INCREMENT,
              `organisation_id` int(10) unsigned NOT NULL,
              `site_id` int(10) unsigned NOT NULL,
              `category_id` int(10) unsigned NOT NULL,
              `uid` varchar(255) NOT NULL,
              `description` text,
              `action_tracker_state` varchar(500) NOT NULL,
              `reported_by` int(11) NOT NULL,
              `action_tracker_timestamp` datetime NOT NULL,
              `due_date` datetime DEFAULT NULL,
              `priority` tinyint(3) unsigned DEFAULT NULL,
              `created_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
              `modified_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
              `created_by` int(11) NOT NULL,
              `modified_by` int(11) NOT NULL,
              `status` tinyint(4) NOT NULL DEFAULT '1',
              `action_tracker_state_type_id` int(11) DEFAULT NULL,
              `is_parent` tinyint(3) unsigned NOT NULL DEFAULT '0',
              `parent_task_id` int(11) DEFAULT NULL,
              PRIMARY KEY (`id`),
              KEY `FK_action_tracker_org_id_idx` (`organisation_id`),
              KEY `FK_action_tracker_site_id_idx` (`site_id`),
              KEY `FK_action_tracker_category_id_idx` (`category_id`),
              CONSTRAINT `FK_action_trackers_org_id` 
                FOREIGN KEY (`organisation_id`) 
                REFERENCES `organisations` (`id`) 
                ON DELETE NO ACTION 
                ON UPDATE NO ACTION,
              CONSTRAINT `FK_action_trackers_site_id` 
                FOREIGN KEY (`site_id`) 
                REFERENCES `incident_locations` (`id`) 
                ON DELETE NO ACTION 
                ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");

        // Each row assigns one user to one tracker, and only the primary key is unique, so the
        // same user can be assigned to the same tracker more than once. action_tracker_id is INT
        // UNSIGNED to match action_trackers.id, as MySQL requires for a foreign key column.
        Execute.Sql(@"
            CREATE TABLE action_trackers_assignees (
              id INT UNSIGNED NOT NULL AUTO_INCREMENT,
              action_tracker_id INT UNSIGNED NOT NULL,
              organisation_id INT UNSIGNED NOT NULL,
              assigned_to INT UNSIGNED NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_at_assignees_at_id_idx (action_tracker_id),
              INDEX FK_at_assignees_assigned_to_idx (assigned_to),
              CONSTRAINT `FK_at_assignees_org_id` 
                FOREIGN KEY (`organisation_id`) 
                REFERENCES `organisations` (`id`) 
                ON DELETE NO ACTION 
                ON UPDATE NO ACTION,
              CONSTRAINT FK_at_assignees_at_id
                FOREIGN KEY (action_tracker_id)
                REFERENCES action_trackers (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION,
              CONSTRAINT FK_at_assignees_assigned_to
                FOREIGN KEY (assigned_to)
                REFERENCES users (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION);
        ");

        // checks is a nullable LONGTEXT, so a check row may exist with no content; a tracker can
        // have several check rows because action_tracker_id is only indexed, not unique.
        Execute.Sql(@"
            CREATE TABLE action_tracker_checks (
                id INT UNSIGNED NOT NULL AUTO_INCREMENT,
                action_tracker_id INT UNSIGNED NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,  
                checks LONGTEXT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX FK_at_checks_at_id_idx (action_tracker_id),
                CONSTRAINT `FK_at_checks_org_id`
                    FOREIGN KEY (`organisation_id`) 
                    REFERENCES `organisations` (`id`) 
                    ON DELETE NO ACTION 
                    ON UPDATE NO ACTION,
                CONSTRAINT FK_at_checks_at_id
                    FOREIGN KEY (action_tracker_id)
                    REFERENCES action_trackers (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            );
        ");
}

    /// <summary>
    /// The two child tables go before action_trackers, since InnoDB will not drop a table that
    /// another table's foreign key still references. Each statement uses IF EXISTS, so Down
    /// completes even when some of these tables are absent.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
            DROP TABLE IF EXISTS action_trackers_assignees;
        ");

        Execute.Sql(@"
            DROP TABLE IF EXISTS action_tracker_checks;
        ");

        Execute.Sql(@"
            DROP TABLE IF EXISTS action_trackers;
        ");

        // Up does not create this table or the next one; with IF EXISTS both drops do nothing when
        // they are absent.
        Execute.Sql(@"
            DROP TABLE IF EXISTS action_trackers_categories_sites;
        ");

        Execute.Sql(@"
            DROP TABLE IF EXISTS action_trackers_categories;
        ");
    }
}
