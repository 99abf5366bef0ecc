/*
 * Creates the investigations table and two child tables, investigation_assignees and
 * investigation_checks, which each point back to it by investigation_id; Down removes all three.
 * Every table carries organisation_id, the same audit columns and a status flag that defaults to
 * 1. Up must create investigations first because both child tables declare foreign keys to it.
 * Down drops the child constraints and indexes before the parent's, then drops the tables children
 * first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so this one runs after
    /// AddInvestigationsModule, since 260409161300 is smaller than 260409172800.
    /// TransactionBehavior.None means the statements are not wrapped in one transaction. If a later
    /// CREATE fails, the tables already made stay, and rerunning Up then fails on them because the
    /// statements have no IF NOT EXISTS.
    /// </summary>
    [Migration(260409172800, TransactionBehavior.None)]
    public class AddInvestigationRelatedTables : Migration
    {
        public override void Up()
        {
            // Each investigation is tied by foreign keys to an organisation, to a site held in
            // incident_locations and to the user in initiated_by. With NO ACTION, MySQL rejects
            // deleting or rekeying any of those parent rows while an investigation still points at
            // it. modified_on has a default but no ON UPDATE clause, so it keeps its insert time
            // unless the application sets it.
            Execute.Sql(@"
        CREATE TABLE investigations (
          id INT UNSIGNED NOT NULL AUTO_INCREMENT,
          organisation_id INT UNSIGNED NOT NULL,
          site_id INT UNSIGNED NOT NULL,
          investigation_uid VARCHAR(255) NOT NULL,
          category_id INT UNSIGNED NOT NULL,
          description TEXT NULL,
          category_of_incident VARCHAR(100) NULL,
          investigation_state VARCHAR(500) NOT NULL,
          investigation_state_type_id INT UNSIGNED NOT NULL,
          initiated_by INT UNSIGNED NOT NULL,
          investigation_start_date DATETIME NULL,
          investigation_end_date DATETIME NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          created_by INT NOT NULL,
          modified_by INT NOT NULL,
          status TINYINT NOT NULL DEFAULT '1',
          PRIMARY KEY (id),
          INDEX FK_investigations_org_id_idx (organisation_id),
          INDEX FK_investigations_site_id_idx (site_id),
          INDEX FK_investigations_initiated_by_idx (initiated_by),
          CONSTRAINT FK_investigations_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_investigations_site_id
            FOREIGN KEY (site_id)
            REFERENCES incident_locations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_investigations_initiated_by
            FOREIGN KEY (initiated_by)
            REFERENCES users (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION);
    ");

            // Links users to an investigation through assigned_to. The only unique key is id, so
            // nothing here stops the same user being assigned to one investigation twice. The
            // foreign key to investigations means an investigation cannot be deleted while
            // assignee rows reference it.
            Execute.Sql(@"
        CREATE TABLE investigation_assignees (
          id INT UNSIGNED NOT NULL AUTO_INCREMENT,
          organisation_id INT UNSIGNED NOT NULL,
          investigation_id INT UNSIGNED NOT NULL,
          assigned_to INT UNSIGNED NOT NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          created_by INT NOT NULL,
          modified_by INT NOT NULL,
          status TINYINT NOT NULL DEFAULT '1',
          PRIMARY KEY (id),
          INDEX FK_investigation_assignees_org_id_idx (organisation_id),
          INDEX FK_investigation_assignees_investigation_id_idx (investigation_id),
          INDEX FK_investigation_assignees_assigned_to_idx (assigned_to),
          CONSTRAINT FK_investigation_assignees_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_investigation_assignees_investigation_id
            FOREIGN KEY (investigation_id)
            REFERENCES investigations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_investigation_assignees_assigned_to
            FOREIGN KEY (assigned_to)
            REFERENCES users (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION);
    ");

            // Stores an investigation's checks as free-form LONGTEXT, whose format is left to the
            // application. Like the assignee rows, these rows block deleting their investigation
            // and their organisation.
            Execute.Sql(@"
        CREATE TABLE investigation_checks (
          id INT NOT NULL AUTO_INCREMENT,
          organisation_id INT UNSIGNED NOT NULL,
          investigation_id INT UNSIGNED NOT NULL,
          checks LONGTEXT NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          created_by INT NOT NULL,
          modified_by INT NOT NULL,
          status TINYINT NOT NULL DEFAULT '1',
          PRIMARY KEY (id),
          INDEX FK_investigation_checks_org_id_idx (organisation_id),
          INDEX FK_investigation_checks_investigation_id_idx (investigation_id),
          CONSTRAINT FK_investigation_checks_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_investigation_checks_investigation_id
            FOREIGN KEY (investigation_id)
            REFERENCES investigations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION);
    ");
        }
        /// <summary>
        /// Each foreign key is dropped before the index on the same column because MySQL will not
        /// drop an index that a foreign key constraint still needs. Tables are dropped children
        /// first, so investigations goes last, once nothing references it.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"ALTER TABLE investigation_checks 
        DROP FOREIGN KEY FK_investigation_checks_org_id;");

            Execute.Sql(@"ALTER TABLE investigation_checks 
        DROP INDEX FK_investigation_checks_org_id_idx;");

            Execute.Sql(@"ALTER TABLE investigation_checks 
        DROP FOREIGN KEY FK_investigation_checks_investigation_id;");

            Execute.Sql(@"ALTER TABLE investigation_checks 
        DROP INDEX FK_investigation_checks_investigation_id_idx;");

            Execute.Sql(@"ALTER TABLE investigation_assignees 
        DROP FOREIGN KEY FK_investigation_assignees_org_id;");

            Execute.Sql(@"ALTER TABLE investigation_assignees 
        DROP INDEX FK_investigation_assignees_org_id_idx;");

            Execute.Sql(@"ALTER TABLE investigation_assignees 
        DROP FOREIGN KEY FK_investigation_assignees_investigation_id;");

            Execute.Sql(@"ALTER TABLE investigation_assignees 
        DROP INDEX FK_investigation_assignees_investigation_id_idx;");

            Execute.Sql(@"ALTER TABLE investigation_assignees 
        DROP FOREIGN KEY FK_investigation_assignees_assigned_to;");

            Execute.Sql(@"ALTER TABLE investigation_assignees 
        DROP INDEX FK_investigation_assignees_assigned_to_idx;");

            Execute.Sql(@"ALTER TABLE investigations 
        DROP FOREIGN KEY FK_investigations_org_id;");

            Execute.Sql(@"ALTER TABLE investigations 
        DROP INDEX FK_investigations_org_id_idx;");

            Execute.Sql(@"ALTER TABLE investigations 
        DROP FOREIGN KEY FK_investigations_site_id;");

            Execute.Sql(@"ALTER TABLE investigations 
        DROP INDEX FK_investigations_site_id_idx;");

            Execute.Sql(@"ALTER TABLE investigations 
        DROP FOREIGN KEY FK_investigations_initiated_by;");

            Execute.Sql(@"ALTER TABLE investigations 
        DROP INDEX FK_investigations_initiated_by_idx;");

            // IF EXISTS lets these drops pass when a table is already gone, but the ALTER TABLE
            // steps above have no such guard and fail first when a table is missing.
            Execute.Sql(@"DROP TABLE IF EXISTS investigation_checks;");

            Execute.Sql(@"DROP TABLE IF EXISTS investigation_assignees;");

            Execute.Sql(@"DROP TABLE IF EXISTS investigations;");
        }
    }
}
