/*
 * Replaces id-based columns with text columns in the incident management schema. Up drops the
 * injury treatment, investigation category, fir team and fir team member tables. It then swaps
 * treatment_of_injury_id on incidents for a VARCHAR treatment_of_injury and adds a VARCHAR
 * category_of_incident to investigations. Down recreates the four tables and swaps the incident
 * column back. Each statement runs as its own SQL batch, in the order written.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250814181500, TransactionBehavior.Default)]
    public class DropInjuryTreatmentAndCategoryTables : Migration
    {
        public override void Up()
        {
            // Drop the related tables first to avoid FK dependency issue
            Execute.Sql(@"
                DROP TABLE IF EXISTS incident_management_investigation_incident_categories;
            ");
            // IF EXISTS lets each drop succeed when the table is already gone, so a run that
            // stopped partway can be repeated.
            Execute.Sql(@"
                DROP TABLE IF EXISTS incident_management_incident_injury_treatments;
            ");
            Execute.Sql(@"
                DROP TABLE IF EXISTS incident_management_fir_team_members;
            ");
            Execute.Sql(@"
                DROP TABLE IF EXISTS incident_management_fir_teams;
            ");

            // Alter the main incident table to update FK column
            Execute.Sql(@"
                ALTER TABLE incident_management_incidents
                    DROP COLUMN treatment_of_injury_id,
                    ADD COLUMN treatment_of_injury VARCHAR(100);
            ");

            // As with treatment_of_injury above, existing rows get NULL here. No values are
            // carried over from the dropped tables or from the dropped id column.
            Execute.Sql(@"
                ALTER TABLE incident_management_investigation
                    ADD COLUMN category_of_incident VARCHAR(100);
            ");
        }

        /// <summary>
        /// Down restores structure only. The recreated tables start empty, treatment_of_injury_id
        /// starts as NULL on every incident, and any text in treatment_of_injury and
        /// category_of_incident is dropped.
        /// </summary>
        public override void Down()
        {
            // Recreate team members first due to dependency
            Execute.Sql(@"
                CREATE TABLE incident_management_fir_team_members (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    fir_team_id INT NOT NULL,
                    member_id INT NOT NULL,
                    role VARCHAR(100),
                    created_by INT NOT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME DEFAULT CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1
                );
            ");
            Execute.Sql(@"
                CREATE TABLE incident_management_fir_teams (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    incident_management_incident_id INT NOT NULL,
                    name VARCHAR(255) NOT NULL,
                    created_by INT NOT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME DEFAULT CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1
                );
            ");

            // Categories, like treatments below, are scoped by an organisation_id column.
            // modified_on is filled with the insert time by default rather than left NULL.
            Execute.Sql(@"
                CREATE TABLE incident_management_investigation_incident_categories (
                    id INT AUTO_INCREMENT PRIMARY KEY,
                    name VARCHAR(255) NOT NULL,
                    description TEXT,
                    organisation_id INT NOT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT NOT NULL,
                    modified_on DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    status TINYINT(1) NOT NULL DEFAULT 1
                );
            ");

            // Recreate the table
            Execute.Sql(@"
                CREATE TABLE incident_management_incident_injury_treatments (
                    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    name VARCHAR(255) NOT NULL,
                    organisation_id INT NOT NULL,
                    created_by INT UNSIGNED NOT NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT NULL,
                    modified_on DATETIME DEFAULT CURRENT_TIMESTAMP,
                    status TINYINT NOT NULL DEFAULT 1
                );
            ");

            // Revert FK column in main incident table
            Execute.Sql(@"
                ALTER TABLE incident_management_incidents
                    DROP COLUMN treatment_of_injury,
                    ADD COLUMN treatment_of_injury_id INT NULL;
            ");

            // Dropping category_of_incident discards any text entered after Up ran.
            Execute.Sql(@"
                ALTER TABLE incident_management_investigation
                    DROP COLUMN category_of_incident;
            ");
        }
    }
}
