/*
 * Renames the r2 feature to Kiken Yochi Training. Up renames the tables r2 and r2_checks, their
 * state columns and the checks link column, and replaces the foreign key with
 * fk_kyt_checks_kyt_id. It then rewrites the module name in acm_modules, organisation_modules and
 * the quoted token in organisation_preferences.preferences. It also renames three key prefixes
 * inside organisation_preferences.page_flags. Down undoes each step with the names swapped.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260708100000)]
    public class RenameR2ToKikenYochiTraining : Migration
    {
        /// <summary>
        /// The foreign key is added back only after both tables carry their new names, so it
        /// references kiken_yochi_training directly. The page_flags replacements match bare
        /// substrings without quotes, so any text containing R2UIDFormatOptions, R2TypeShortCode or
        /// R2_SSC is rewritten wherever it appears; for example 'R2_SSC_X' becomes
        /// 'KikenYochiTraining_SSC_X'.
        /// </summary>
        public override void Up()
        {
            // ---- DB TABLES & COLUMNS ----
            // 1. Drop the incoming FK from r2_checks
            // 2. Rename r2 → kiken_yochi_training, r2_state + r2_state_type_id columns
            // 3. Rename r2_checks → kiken_yochi_training_checks, r2_id → kiken_yochi_training_id
            // 4. Re-add FK referencing the new table names
            Execute.Sql(@"
            ALTER TABLE r2_checks
                DROP FOREIGN KEY fk_r2_checks_r2_id;

            ALTER TABLE r2
                CHANGE COLUMN r2_state          kiken_yochi_training_state          VARCHAR(500)     NOT NULL,
                CHANGE COLUMN r2_state_type_id  kiken_yochi_training_state_type_id  INT UNSIGNED     NOT NULL;

            ALTER TABLE r2_checks
                CHANGE COLUMN r2_id kiken_yochi_training_id INT NOT NULL;

            RENAME TABLE r2        TO kiken_yochi_training;
            RENAME TABLE r2_checks TO kiken_yochi_training_checks;

            ALTER TABLE kiken_yochi_training_checks
                ADD CONSTRAINT fk_kyt_checks_kyt_id
                FOREIGN KEY (kiken_yochi_training_id)
                REFERENCES kiken_yochi_training (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

            // ---- ACM_MODULES TABLE ----
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'KikenYochiTraining', description = 'KikenYochiTraining Module'
            WHERE name = 'r2';

            UPDATE acm_modules
            SET name = 'app-KikenYochiTraining', description = 'App KikenYochiTraining Module'
            WHERE name = 'app-r2';
        ");

            // ---- ORGANISATION_MODULES TABLE ----
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'KikenYochiTraining'
            WHERE modules = 'r2';
        ");

            // ---- ORGANISATION_PREFERENCES TABLE ----
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""r2""', '""KikenYochiTraining""')
            WHERE preferences LIKE '%""r2""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R2UIDFormatOptions', 'KikenYochiTrainingUIDFormatOptions')
            WHERE page_flags LIKE '%R2UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R2TypeShortCode', 'KikenYochiTrainingTypeShortCode')
            WHERE page_flags LIKE '%R2TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R2_SSC', 'KikenYochiTraining_SSC')
            WHERE page_flags LIKE '%R2_SSC%';
        ");
        }

        /// <summary>
        /// Down follows Up's order, so the foreign key is gone before the tables and columns get
        /// their r2 names back.
        /// </summary>
        public override void Down()
        {
            // The constraint name fk_kyt_checks_kyt_id must match the one Up created, or the DROP
            // fails and the rollback stops at this statement.
            Execute.Sql(@"
            ALTER TABLE kiken_yochi_training_checks
                DROP FOREIGN KEY fk_kyt_checks_kyt_id;

            ALTER TABLE kiken_yochi_training
                CHANGE COLUMN kiken_yochi_training_state         r2_state          VARCHAR(500)  NOT NULL,
                CHANGE COLUMN kiken_yochi_training_state_type_id r2_state_type_id  INT UNSIGNED  NOT NULL;

            ALTER TABLE kiken_yochi_training_checks
                CHANGE COLUMN kiken_yochi_training_id r2_id INT NOT NULL;

            RENAME TABLE kiken_yochi_training        TO r2;
            RENAME TABLE kiken_yochi_training_checks TO r2_checks;

            ALTER TABLE r2_checks
                ADD CONSTRAINT fk_r2_checks_r2_id
                FOREIGN KEY (r2_id)
                REFERENCES r2 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

            // Descriptions go back to 'r2 Module' and 'App r2 Module'. The match is on the joined
            // name, which a rollback of the later AddSpaceToTBTandKYTModuleNames migration
            // restores before this runs.
            Execute.Sql(@"
            UPDATE acm_modules SET name = 'r2',     description = 'r2 Module'     WHERE name = 'KikenYochiTraining';
            UPDATE acm_modules SET name = 'app-r2', description = 'App r2 Module' WHERE name = 'app-KikenYochiTraining';
        ");

            // Every row equal to KikenYochiTraining reverts to r2.
            Execute.Sql(@"
            UPDATE organisation_modules SET modules = 'r2' WHERE modules = 'KikenYochiTraining';
        ");

            // The page_flags reversal matches the long names, so 'KikenYochiTraining_SSC' turns
            // back into 'R2_SSC'. Any key that already used a long form before Up ran is changed
            // as well.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""KikenYochiTraining""', '""r2""')
            WHERE preferences LIKE '%""KikenYochiTraining""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'KikenYochiTrainingUIDFormatOptions', 'R2UIDFormatOptions')
            WHERE page_flags LIKE '%KikenYochiTrainingUIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'KikenYochiTrainingTypeShortCode', 'R2TypeShortCode')
            WHERE page_flags LIKE '%KikenYochiTrainingTypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'KikenYochiTraining_SSC', 'R2_SSC')
            WHERE page_flags LIKE '%KikenYochiTraining_SSC%';
        ");
        }
    }
}
