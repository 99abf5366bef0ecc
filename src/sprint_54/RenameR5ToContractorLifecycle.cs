/*
 * Renames the r5 tables, their r5-prefixed columns and the foreign key between them to
 * contractor_lifecycle names. It then rewrites stored strings that name the module: acm_modules
 * names and descriptions, whole organisation_modules values, and quoted tokens and flag keys
 * inside organisation_preferences. Columns are renamed while the tables still have their old
 * names, then the tables are renamed. Only after that is the key added back under a new name, so
 * it is created against the renamed table and column. Down runs the mirror image with every
 * mapping reversed.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260810100000)]
    public class RenameR5ToContractorLifecycle : Migration
    {
        /// <summary>
        /// CHANGE COLUMN replaces a column's whole definition, so the types and NOT NULL written
        /// here must match the live columns. Anything not restated, such as a default or a comment,
        /// does not survive the rename. The recreated key keeps NO ACTION for both delete and
        /// update.
        /// </summary>
        public override void Up()
        {
            // FK must be dropped before renaming columns/tables.
            Execute.Sql(@"
            ALTER TABLE r5_checks
                DROP FOREIGN KEY fk_r5_checks_r5_id;

            ALTER TABLE r5
                CHANGE COLUMN r5_state          contractor_lifecycle_state          VARCHAR(500)     NOT NULL,
                CHANGE COLUMN r5_state_type_id  contractor_lifecycle_state_type_id  INT UNSIGNED     NOT NULL;

            ALTER TABLE r5_checks
                CHANGE COLUMN r5_id contractor_lifecycle_id INT NOT NULL;

            RENAME TABLE r5        TO contractor_lifecycle;
            RENAME TABLE r5_checks TO contractor_lifecycle_checks;

            ALTER TABLE contractor_lifecycle_checks
                ADD CONSTRAINT fk_cl_checks_cl_id
                FOREIGN KEY (contractor_lifecycle_id)
                REFERENCES contractor_lifecycle (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
            // ACM modules
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Contractor Lifecycle', description = 'Contractor Lifecycle Module'
            WHERE name = 'r5';

            UPDATE acm_modules
            SET name = 'app-Contractor Lifecycle', description = 'App Contractor Lifecycle Module'
            WHERE name = 'app-r5';
        ");

            // Organisation modules - full-string match
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Contractor Lifecycle'
            WHERE modules = 'r5';
        ");

            // In this verbatim C# string a doubled quote becomes a single one, so the SQL matches
            // "r5" together with its quotes and leaves r5 inside longer words alone. For example,
            // ["r5","Audit"] becomes ["Contractor Lifecycle","Audit"]. The page_flags keys are
            // replaced wherever they occur as substrings. In LIKE an underscore matches any single
            // character, so '%R5_SSC%' can select extra rows, but REPLACE changes only the exact
            // text.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""r5""', '""Contractor Lifecycle""')
            WHERE preferences LIKE '%""r5""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R5UIDFormatOptions', 'ContractorLifecycleUIDFormatOptions')
            WHERE page_flags LIKE '%R5UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R5TypeShortCode', 'ContractorLifecycleTypeShortCode')
            WHERE page_flags LIKE '%R5TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R5_SSC', 'ContractorLifecycle_SSC')
            WHERE page_flags LIKE '%R5_SSC%';
        ");
        }


        /// <summary>
        /// Undoes Up in mirror order: drop the new key, rename the columns back, rename the tables
        /// back, then restore the original key name fk_r5_checks_r5_id.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE contractor_lifecycle_checks
                DROP FOREIGN KEY fk_cl_checks_cl_id;

            ALTER TABLE contractor_lifecycle
                CHANGE COLUMN contractor_lifecycle_state          r5_state          VARCHAR(500)     NOT NULL,
                CHANGE COLUMN contractor_lifecycle_state_type_id  r5_state_type_id  INT UNSIGNED     NOT NULL;

            ALTER TABLE contractor_lifecycle_checks
                CHANGE COLUMN contractor_lifecycle_id r5_id INT NOT NULL;

            RENAME TABLE contractor_lifecycle        TO r5;
            RENAME TABLE contractor_lifecycle_checks TO r5_checks;

            ALTER TABLE r5_checks
                ADD CONSTRAINT fk_r5_checks_r5_id
                FOREIGN KEY (r5_id)
                REFERENCES r5 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
            // ACM modules
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'r5', description = 'r5 Module'
            WHERE name = 'Contractor Lifecycle';

            UPDATE acm_modules
            SET name = 'app-r5', description = 'App r5 Module'
            WHERE name = 'app-Contractor Lifecycle';
        ");

            // Only rows whose whole value is 'Contractor Lifecycle' change, including any that
            // already held that value before Up ran.
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'r5'
            WHERE modules = 'Contractor Lifecycle';
        ");

            // Every quoted "Contractor Lifecycle" token and every new flag key is turned back,
            // whether or not Up wrote it.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""Contractor Lifecycle""', '""r5""')
            WHERE preferences LIKE '%""Contractor Lifecycle""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'ContractorLifecycleUIDFormatOptions', 'R5UIDFormatOptions')
            WHERE page_flags LIKE '%ContractorLifecycleUIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'ContractorLifecycleTypeShortCode', 'R5TypeShortCode')
            WHERE page_flags LIKE '%ContractorLifecycleTypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'ContractorLifecycle_SSC', 'R5_SSC')
            WHERE page_flags LIKE '%ContractorLifecycle_SSC%';
        ");
        }
    }
}
