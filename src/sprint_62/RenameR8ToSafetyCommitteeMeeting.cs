/*
 * Renames the r8 module to Safety Committee Meeting in both the schema and the data, with the SQL
 * split into private helpers that Up and Down call in a fixed order. Up renames r8 and r8_checks
 * together with their columns and foreign key, then the module rows in acm_modules and
 * organisation_modules, then the names in organisation_preferences. Down calls three mirror
 * helpers in the same group order, and its module helper covers both module tables at once. No
 * statement checks for existing objects, so each direction needs the other direction's end state.
 */
namespace IncidentReporter.Migrations.Migrations.sprint_62
{
    using global::FluentMigrator;

    [Migration(261110100000, TransactionBehavior.Default)]
    public class RenameR8ToSafetyCommitteeMeeting : Migration
    {
        /// <summary>
        /// Each helper sends its own Execute.Sql batch. The batches run in call order, so the table
        /// renames are complete before any module or preference text changes.
        /// </summary>
        public override void Up()
        {
            // ------------------------------------------------------------------
            // 1-5. Rename the tables and the columns to match the entity model.
            // ------------------------------------------------------------------
            this.UpRenameTablesAndColumns();

            // ------------------------------------------------------------------
            // 6-7. Module names.
            // ------------------------------------------------------------------
            this.UpRenameAcmModules();
            // This call is step 8, although it sits under the 6-7 heading. It applies the same
            // name mapping as acm_modules to the plain-string modules column.
            this.UpRenameOrganisationModules();

            // ------------------------------------------------------------------
            // 9-11. Organisation preferences.
            // ------------------------------------------------------------------
            this.UpRenameOrganisationPreferences();
        }

        /// <summary>
        /// The groups run in Up's order rather than in reverse. The module and preference updates
        /// only rewrite text columns and never name the r8 tables.
        /// </summary>
        public override void Down()
        {
            // ------------------------------------------------------------------
            // 1-5 reversed
            // ------------------------------------------------------------------
            this.DownRenameTablesAndColumns();

            // ------------------------------------------------------------------
            // 6-7 reversed
            // ------------------------------------------------------------------
            this.DownRenameModules();

            // ------------------------------------------------------------------
            // 9-11 reversed
            // ------------------------------------------------------------------
            this.DownRenameOrganisationPreferences();
        }

        /// <summary>
        /// The order is required. fk_r8_checks_r8_id is dropped before r8_id is renamed, the
        /// columns are renamed while the tables still have their r8 names, and fk_scm_checks_scm_id
        /// is added only after both RENAME TABLE statements, when its target table and column
        /// exist. The column definitions restate the current types.
        /// </summary>
        private void UpRenameTablesAndColumns()
        {
            this.Execute.Sql(@"
            ALTER TABLE r8_checks
                DROP FOREIGN KEY fk_r8_checks_r8_id;

            ALTER TABLE r8
                CHANGE COLUMN r8_state
                    safety_committee_meeting_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN r8_state_type_id
                    safety_committee_meeting_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE r8_checks
                CHANGE COLUMN r8_id safety_committee_meeting_id INT NOT NULL;

            RENAME TABLE r8        TO safety_committee_meeting;
            RENAME TABLE r8_checks TO safety_committee_meeting_checks;

            ALTER TABLE safety_committee_meeting_checks
                ADD CONSTRAINT fk_scm_checks_scm_id
                FOREIGN KEY (safety_committee_meeting_id)
                REFERENCES safety_committee_meeting (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
        }

        private void UpRenameAcmModules()
        {
            // Both spellings of the old name are matched. The portal row and its 'app-' row get
            // separate names and descriptions.
            this.Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Safety Committee Meeting',
                description = 'Safety Committee Meeting Module'
            WHERE name IN ('r8', 'R8');

            UPDATE acm_modules
            SET name = 'app-Safety Committee Meeting',
                description = 'App Safety Committee Meeting Module'
            WHERE name IN ('app-r8', 'app-R8');
        ");
        }

        private void UpRenameOrganisationModules()
        {
            this.Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Safety Committee Meeting'
            WHERE modules IN ('r8', 'R8');

            UPDATE organisation_modules
            SET modules = 'app-Safety Committee Meeting'
            WHERE modules IN ('app-r8', 'app-R8');
        ");
        }

        private void UpRenameOrganisationPreferences()
        {
            // The nested REPLACE handles "r8" and then "R8", because REPLACE matches case exactly.
            // For example, "r8","R8" becomes "Safety Committee Meeting","Safety Committee
            // Meeting". The page flag keys are replaced as bare substrings, so they change
            // anywhere in page_flags, including inside a longer key.
            this.Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(
                REPLACE(preferences, '""r8""', '""Safety Committee Meeting""'),
                '""R8""',
                '""Safety Committee Meeting""')
            WHERE preferences LIKE '%""r8""%'
               OR preferences LIKE '%""R8""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R8UIDFormatOptions',
                'SafetyCommitteeMeetingUIDFormatOptions')
            WHERE page_flags LIKE '%R8UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R8TypeShortCode',
                'SafetyCommitteeMeetingTypeShortCode')
            WHERE page_flags LIKE '%R8TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R8_SSC',
                'SafetyCommitteeMeeting_SSC')
            WHERE page_flags LIKE '%R8_SSC%';
        ");
        }

        private void DownRenameTablesAndColumns()
        {
            // This mirrors UpRenameTablesAndColumns. It drops fk_scm_checks_scm_id, renames the
            // columns and then the tables, and rebuilds fk_r8_checks_r8_id against r8 (id). The
            // column definitions match Up, so a round trip leaves the types unchanged.
            this.Execute.Sql(@"
            ALTER TABLE safety_committee_meeting_checks
                DROP FOREIGN KEY fk_scm_checks_scm_id;

            ALTER TABLE safety_committee_meeting
                CHANGE COLUMN safety_committee_meeting_state
                    r8_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN safety_committee_meeting_state_type_id
                    r8_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE safety_committee_meeting_checks
                CHANGE COLUMN safety_committee_meeting_id r8_id INT NOT NULL;

            RENAME TABLE safety_committee_meeting        TO r8;
            RENAME TABLE safety_committee_meeting_checks TO r8_checks;

            ALTER TABLE r8_checks
                ADD CONSTRAINT fk_r8_checks_r8_id
                FOREIGN KEY (r8_id)
                REFERENCES r8 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
        }

        private void DownRenameModules()
        {
            // Both acm_modules and organisation_modules are restored in one batch, always to
            // upper-case 'R8' and 'app-R8'. Up merged 'r8' and 'R8' into one name, so the earlier
            // spelling is not recovered.
            this.Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'R8', description = 'R8 Module'
            WHERE name = 'Safety Committee Meeting';

            UPDATE acm_modules
            SET name = 'app-R8', description = 'App R8 Module'
            WHERE name = 'app-Safety Committee Meeting';

            UPDATE organisation_modules
            SET modules = 'R8'
            WHERE modules = 'Safety Committee Meeting';

            UPDATE organisation_modules
            SET modules = 'app-R8'
            WHERE modules = 'app-Safety Committee Meeting';
        ");
        }

        private void DownRenameOrganisationPreferences()
        {
            // Each "Safety Committee Meeting" goes back to "R8" only, so rows that held "r8"
            // before Up return as "R8". The page_flags keys regain their R8 prefix.
            this.Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(
                preferences,
                '""Safety Committee Meeting""',
                '""R8""')
            WHERE preferences LIKE '%""Safety Committee Meeting""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'SafetyCommitteeMeetingUIDFormatOptions',
                'R8UIDFormatOptions')
            WHERE page_flags LIKE '%SafetyCommitteeMeetingUIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'SafetyCommitteeMeetingTypeShortCode',
                'R8TypeShortCode')
            WHERE page_flags LIKE '%SafetyCommitteeMeetingTypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'SafetyCommitteeMeeting_SSC',
                'R8_SSC')
            WHERE page_flags LIKE '%SafetyCommitteeMeeting_SSC%';
        ");
        }
    }
}
