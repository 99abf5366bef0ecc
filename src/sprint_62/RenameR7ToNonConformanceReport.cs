/*
 * Renames the r7 module to Non-Conformance Report in both the schema and the data. Up first
 * renames the r7 and r7_checks tables and their columns and rebuilds the foreign key between them.
 * It then rewrites the module name in acm_modules and organisation_modules, then rewrites quoted
 * names in organisation_preferences.preferences and three prefixed keys in page_flags. Down runs
 * the same groups in the same order with the names swapped back. No statement tests whether an
 * object exists, so each direction needs the other direction's end state to be in place.
 */
namespace IncidentReporter.Migrations.Migrations.sprint_62
{
    using global::FluentMigrator;

    /// <summary>
    /// FluentMigrator runs migrations in ascending version order. MySQL commits implicitly at each
    /// ALTER TABLE and RENAME TABLE, so the transaction requested here cannot undo schema
    /// statements that ran before a failing one; those statements stay applied.
    /// </summary>
    [Migration(261102184500, TransactionBehavior.Default)]
    public class RenameR7ToNonConformanceReport : Migration
    {
        /// <summary>
        /// The foreign key is dropped before any rename and re-added last, under a new name that
        /// points at the renamed table and column. CHANGE COLUMN restates the whole column
        /// definition, so each type and NOT NULL here must match the current column, or the rename
        /// changes it too. REPLACE matches case exactly, hence one pass for "r7" and one for "R7".
        /// The double quotes limit the match to whole quoted strings, so "r7" becomes
        /// "Non-Conformance Report" while "r70" is untouched. The page_flags replacements have no
        /// quotes and change the text wherever it appears.
        /// </summary>
        public override void Up()
        {
            // ------------------------------------------------------------------
            // 1-5. Rename the tables and the columns to match the entity model.
            // ------------------------------------------------------------------
            this.Execute.Sql(@"
            ALTER TABLE r7_checks
                DROP FOREIGN KEY fk_r7_checks_r7_id;

            ALTER TABLE r7
                CHANGE COLUMN r7_state
                    non_conformance_report_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN r7_state_type_id
                    non_conformance_report_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE r7_checks
                CHANGE COLUMN r7_id non_conformance_report_id INT NOT NULL;

            RENAME TABLE r7        TO non_conformance_report;
            RENAME TABLE r7_checks TO non_conformance_report_checks;

            ALTER TABLE non_conformance_report_checks
                ADD CONSTRAINT fk_ncr_checks_ncr_id
                FOREIGN KEY (non_conformance_report_id)
                REFERENCES non_conformance_report (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

            // ------------------------------------------------------------------
            // 6-7. Module rows for the portal and app modules.
            // ------------------------------------------------------------------
            this.Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Non-Conformance Report',
                description = 'Non-Conformance Report Module'
            WHERE name IN ('r7', 'R7');

            UPDATE acm_modules
            SET name = 'app-Non-Conformance Report',
                description = 'App Non-Conformance Report Module'
            WHERE name IN ('app-r7', 'app-R7');
        ");

            // ------------------------------------------------------------------
            // 8. Organisation modules. The module name is stored as a plain
            //    string, so older 'R7' values are moved to the new name explicitly.
            // ------------------------------------------------------------------
            this.Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Non-Conformance Report'
            WHERE modules IN ('r7', 'R7');

            UPDATE organisation_modules
            SET modules = 'app-Non-Conformance Report'
            WHERE modules IN ('app-r7', 'app-R7');
        ");

            // ------------------------------------------------------------------
            // 9-11. Organisation preferences and any page flag that was stored
            //       under the old r7 prefix.
            // ------------------------------------------------------------------
            this.Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(
                REPLACE(preferences, '""r7""', '""Non-Conformance Report""'),
                '""R7""',
                '""Non-Conformance Report""')
            WHERE preferences LIKE '%""r7""%' OR preferences LIKE '%""R7""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R7UIDFormatOptions',
                'NonConformanceReportUIDFormatOptions')
            WHERE page_flags LIKE '%R7UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R7TypeShortCode',
                'NonConformanceReportTypeShortCode')
            WHERE page_flags LIKE '%R7TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R7_SSC',
                'NonConformanceReport_SSC')
            WHERE page_flags LIKE '%R7_SSC%';
        ");
        }

        /// <summary>
        /// Down restores the r7 names in the same group order as Up. Each new name maps back to one
        /// spelling only: module rows become 'R7' or 'app-R7', and preferences get "R7", whatever
        /// case they had before Up. The acm_modules descriptions are set to 'r7 Module' and 'App r7
        /// Module'. With ON DELETE NO ACTION, MySQL refuses to delete an r7 row while r7_checks
        /// rows still reference it.
        /// </summary>
        public override void Down()
        {
            // Reverse of the table renames above.
            this.Execute.Sql(@"
            ALTER TABLE non_conformance_report_checks
                DROP FOREIGN KEY fk_ncr_checks_ncr_id;

            ALTER TABLE non_conformance_report
                CHANGE COLUMN non_conformance_report_state
                    r7_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN non_conformance_report_state_type_id
                    r7_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE non_conformance_report_checks
                CHANGE COLUMN non_conformance_report_id r7_id INT NOT NULL;

            RENAME TABLE non_conformance_report        TO r7;
            RENAME TABLE non_conformance_report_checks TO r7_checks;

            ALTER TABLE r7_checks
                ADD CONSTRAINT fk_r7_checks_r7_id
                FOREIGN KEY (r7_id)
                REFERENCES r7 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

            // Reverse of the module rename above.
            this.Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'R7', description = 'r7 Module'
            WHERE name = 'Non-Conformance Report';

            UPDATE acm_modules
            SET name = 'app-R7', description = 'App r7 Module'
            WHERE name = 'app-Non-Conformance Report';
        ");

            // Reverse of the organisation modules rename above.
            this.Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'R7'
            WHERE modules = 'Non-Conformance Report';

            UPDATE organisation_modules
            SET modules = 'app-R7'
            WHERE modules = 'app-Non-Conformance Report';
        ");

            // Reverse of the preferences / page flag rename above.
            this.Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(
                preferences,
                '""Non-Conformance Report""',
                '""R7""')
            WHERE preferences LIKE '%""Non-Conformance Report""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'NonConformanceReportUIDFormatOptions',
                'R7UIDFormatOptions')
            WHERE page_flags LIKE '%NonConformanceReportUIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'NonConformanceReportTypeShortCode',
                'R7TypeShortCode')
            WHERE page_flags LIKE '%NonConformanceReportTypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'NonConformanceReport_SSC',
                'R7_SSC')
            WHERE page_flags LIKE '%NonConformanceReport_SSC%';
        ");
        }
    }
}
