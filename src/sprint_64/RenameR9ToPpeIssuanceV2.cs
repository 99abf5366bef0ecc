/*
 * Renames the reserve module r9 to PPE Issuance V2 across schema and data. This covers the r9 and
 * r9_checks tables and their prefixed columns, acm_modules rows, organisation_modules entries,
 * preference JSON, page-flag keys and module table configs. Every step is raw MySQL with no
 * existence checks, so Up requires that the r9 tables and the fk_r9_checks_r9_id key exist. Down
 * writes only the uppercase R9 forms, so names that were lowercase r9 before Up come back as R9.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261124100000)]
    public class RenameR9ToPpeIssuanceV2 : Migration
    {
        public override void Up()
        {
            // The tables are renamed first, so the renamed tables already exist when the config
            // rows are pointed at them.
            UpRenameTablesAndColumns();
            UpRenameAcmModules();
            UpRenameOrganisationModules();
            UpRenameOrganisationPreferences();
            UpRenameModuleTableConfigs();
        }

        public override void Down()
        {
            // Reverts the config rows before the tables go back to their r9 names. The module and
            // preference renames follow.
            DownRenameModuleTableConfigs();
            DownRenameTablesAndColumns();
            DownRenameModules();
            DownRenameOrganisationPreferences();
        }

        private void UpRenameModuleTableConfigs()
        {
            // IF keeps a null checks_table or checks_id_column null, so only configs that had a
            // checks table receive the new checks names. The mapping update selects rows by the
            // old checks table name.
            Execute.Sql(@"
            UPDATE module_table_configs
            SET table_name = 'ppe_issuance_v2',
                checks_table = IF(checks_table IS NULL, NULL, 'ppe_issuance_v2_checks'),
                checks_id_column = IF(checks_id_column IS NULL, NULL, 'ppe_issuance_v2_id')
            WHERE table_name = 'r9';

            UPDATE module_id_table_mapping
            SET table_name = 'ppe_issuance_v2_checks',
                entity_id_column_name = 'ppe_issuance_v2_id'
            WHERE table_name = 'r9_checks';
        ");
        }

        private void DownRenameModuleTableConfigs()
        {
            // Selects by the new table names, so any config or mapping row that later points at
            // ppe_issuance_v2 is also switched back to r9.
            Execute.Sql(@"
            UPDATE module_table_configs
            SET table_name = 'r9',
                checks_table = IF(checks_table IS NULL, NULL, 'r9_checks'),
                checks_id_column = IF(checks_id_column IS NULL, NULL, 'r9_id')
            WHERE table_name = 'ppe_issuance_v2';

            UPDATE module_id_table_mapping
            SET table_name = 'r9_checks',
                entity_id_column_name = 'r9_id'
            WHERE table_name = 'ppe_issuance_v2_checks';
        ");
        }

        private void UpRenameTablesAndColumns()
        {
            // The foreign key is dropped first so that its referencing column can be renamed. It
            // is recreated under a new name only after both tables are renamed, so it references
            // ppe_issuance_v2. CHANGE COLUMN replaces the whole column definition: the types and
            // NOT NULL written here become the definition, and any default or attribute that is
            // not restated is dropped.
            Execute.Sql(@"
            ALTER TABLE r9_checks
                DROP FOREIGN KEY fk_r9_checks_r9_id;

            ALTER TABLE r9
                CHANGE COLUMN r9_state
                    ppe_issuance_v2_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN r9_state_type_id
                    ppe_issuance_v2_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE r9_checks
                CHANGE COLUMN r9_id ppe_issuance_v2_id INT NOT NULL;

            RENAME TABLE r9        TO ppe_issuance_v2;
            RENAME TABLE r9_checks TO ppe_issuance_v2_checks;

            ALTER TABLE ppe_issuance_v2_checks
                ADD CONSTRAINT fk_ppe_iss_v2_checks_ppe_iss_v2_id
                FOREIGN KEY (ppe_issuance_v2_id)
                REFERENCES ppe_issuance_v2 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
        }

        private void UpRenameAcmModules()
        {
            // Both case variants of the old name are matched, so rows stored as r9 or R9 are
            // renamed. The app- module row gets its own matching name and description.
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'PPE Issuance V2',
                description = 'PPE Issuance V2 Module'
            WHERE name IN ('r9', 'R9');

            UPDATE acm_modules
            SET name = 'app-PPE Issuance V2',
                description = 'App PPE Issuance V2 Module'
            WHERE name IN ('app-r9', 'app-R9');
        ");
        }

        private void UpRenameOrganisationModules()
        {
            // Each modules value is compared whole, so only rows that hold exactly one of the old
            // names change.
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'PPE Issuance V2'
            WHERE modules IN ('r9', 'R9');

            UPDATE organisation_modules
            SET modules = 'app-PPE Issuance V2'
            WHERE modules IN ('app-r9', 'app-R9');
        ");
        }

        private void UpRenameOrganisationPreferences()
        {
            // The inner REPLACE handles "r9" and the outer one handles "R9". Because the
            // surrounding double quotes are part of the match, only whole JSON strings change; for
            // example ["r9","Audits"] becomes ["PPE Issuance V2","Audits"], while longer values
            // that merely contain r9 stay untouched. The page_flags updates replace plain
            // substrings, so any text containing R9UIDFormatOptions, R9TypeShortCode or R9_SSC is
            // rewritten wherever it appears.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(
                REPLACE(preferences, '""r9""', '""PPE Issuance V2""'),
                '""R9""',
                '""PPE Issuance V2""')
            WHERE preferences LIKE '%""r9""%'
               OR preferences LIKE '%""R9""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R9UIDFormatOptions',
                'PpeIssuanceV2UIDFormatOptions')
            WHERE page_flags LIKE '%R9UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R9TypeShortCode',
                'PpeIssuanceV2TypeShortCode')
            WHERE page_flags LIKE '%R9TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'R9_SSC',
                'PpeIssuanceV2_SSC')
            WHERE page_flags LIKE '%R9_SSC%';
        ");
        }

        private void DownRenameTablesAndColumns()
        {
            // Mirrors UpRenameTablesAndColumns. It drops the new foreign key, restores the r9
            // column and table names, and then recreates fk_r9_checks_r9_id against r9.
            Execute.Sql(@"
            ALTER TABLE ppe_issuance_v2_checks
                DROP FOREIGN KEY fk_ppe_iss_v2_checks_ppe_iss_v2_id;

            ALTER TABLE ppe_issuance_v2
                CHANGE COLUMN ppe_issuance_v2_state
                    r9_state VARCHAR(500) NOT NULL,
                CHANGE COLUMN ppe_issuance_v2_state_type_id
                    r9_state_type_id INT UNSIGNED NOT NULL;

            ALTER TABLE ppe_issuance_v2_checks
                CHANGE COLUMN ppe_issuance_v2_id r9_id INT NOT NULL;

            RENAME TABLE ppe_issuance_v2        TO r9;
            RENAME TABLE ppe_issuance_v2_checks TO r9_checks;

            ALTER TABLE r9_checks
                ADD CONSTRAINT fk_r9_checks_r9_id
                FOREIGN KEY (r9_id)
                REFERENCES r9 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
        }

        private void DownRenameModules()
        {
            // Restores only the uppercase R9 and app-R9 names, both in acm_modules and in
            // organisation_modules.
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'R9', description = 'R9 Module'
            WHERE name = 'PPE Issuance V2';

            UPDATE acm_modules
            SET name = 'app-R9', description = 'App R9 Module'
            WHERE name = 'app-PPE Issuance V2';

            UPDATE organisation_modules
            SET modules = 'R9'
            WHERE modules = 'PPE Issuance V2';

            UPDATE organisation_modules
            SET modules = 'app-R9'
            WHERE modules = 'app-PPE Issuance V2';
        ");
        }

        private void DownRenameOrganisationPreferences()
        {
            // Only the quoted "PPE Issuance V2" value is changed back, and it always becomes "R9",
            // even where the preference held "r9" before Up.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(
                preferences,
                '""PPE Issuance V2""',
                '""R9""')
            WHERE preferences LIKE '%""PPE Issuance V2""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'PpeIssuanceV2UIDFormatOptions',
                'R9UIDFormatOptions')
            WHERE page_flags LIKE '%PpeIssuanceV2UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'PpeIssuanceV2TypeShortCode',
                'R9TypeShortCode')
            WHERE page_flags LIKE '%PpeIssuanceV2TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(
                page_flags,
                'PpeIssuanceV2_SSC',
                'R9_SSC')
            WHERE page_flags LIKE '%PpeIssuanceV2_SSC%';
        ");
        }
    }
}
