/*
 * Renames the r1 feature to Toolbox Talk. Up renames the tables r1 and r1_checks, their state
 * columns and the checks link column, and rebuilds the foreign key under a new name, then rewrites
 * the module name in acm_modules, organisation_modules and organisation_preferences. Down reverses
 * every step. The name written here, ToolboxTalk without a space, is the value
 * AddSpaceToTBTandKYTModuleNames later matches, so that migration relies on this one having run
 * first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260707130000)]
    public class RenameR1ToToolboxTalk : Migration
    {
        /// <summary>
        /// The foreign key has to be dropped before the columns and tables it names are changed.
        /// Each CHANGE COLUMN restates the type and NOT NULL, because CHANGE replaces the whole
        /// column definition.
        /// </summary>
        public override void Up()
        {
            // ---- DB TABLES & COLUMNS ----
            // 1. Drop the incoming FK from r1_checks
            // 2. Rename r1_state + r1_state_type_id columns, r1 → toolbox_talk
            // 3. Rename r1_id → toolbox_talk_id, r1_checks → toolbox_talk_checks
            // 4. Re-add FK referencing the new table names
            Execute.Sql(@"
            ALTER TABLE r1_checks
                DROP FOREIGN KEY fk_r1_checks_r1_id;

            ALTER TABLE r1
                CHANGE COLUMN r1_state          toolbox_talk_state          VARCHAR(500)     NOT NULL,
                CHANGE COLUMN r1_state_type_id  toolbox_talk_state_type_id  INT UNSIGNED     NOT NULL;

            ALTER TABLE r1_checks
                CHANGE COLUMN r1_id toolbox_talk_id INT NOT NULL;

            RENAME TABLE r1        TO toolbox_talk;
            RENAME TABLE r1_checks TO toolbox_talk_checks;

            ALTER TABLE toolbox_talk_checks
                ADD CONSTRAINT fk_toolbox_talk_checks_toolbox_talk_id
                FOREIGN KEY (toolbox_talk_id)
                REFERENCES toolbox_talk (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

            // ---- ACM_MODULES TABLE ----
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'ToolboxTalk', description = 'ToolboxTalk Module'
            WHERE name = 'r1';

            UPDATE acm_modules
            SET name = 'app-ToolboxTalk', description = 'App ToolboxTalk Module'
            WHERE name = 'app-r1';
        ");

            // ---- ORGANISATION_MODULES TABLE ----
            Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'ToolboxTalk'
            WHERE modules = 'r1';
        ");

            // ---- ORGANISATION_PREFERENCES TABLE ----
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""r1""', '""ToolboxTalk""')
            WHERE preferences LIKE '%""r1""%';
        ");
        }

        /// <summary>
        /// Down keeps Up's order with the names swapped: drop the new foreign key, restore the
        /// column names, rename the tables back, then re-create fk_r1_checks_r1_id.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE toolbox_talk_checks
                DROP FOREIGN KEY fk_toolbox_talk_checks_toolbox_talk_id;

            ALTER TABLE toolbox_talk
                CHANGE COLUMN toolbox_talk_state         r1_state          VARCHAR(500)  NOT NULL,
                CHANGE COLUMN toolbox_talk_state_type_id r1_state_type_id  INT UNSIGNED  NOT NULL;

            ALTER TABLE toolbox_talk_checks
                CHANGE COLUMN toolbox_talk_id r1_id INT NOT NULL;

            RENAME TABLE toolbox_talk        TO r1;
            RENAME TABLE toolbox_talk_checks TO r1_checks;

            ALTER TABLE r1_checks
                ADD CONSTRAINT fk_r1_checks_r1_id
                FOREIGN KEY (r1_id)
                REFERENCES r1 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

            // These updates match the joined name ToolboxTalk. Migrations roll back newest first,
            // so AddSpaceToTBTandKYTModuleNames has already turned the spaced names back into that
            // form before this runs.
            Execute.Sql(@"
            UPDATE acm_modules SET name = 'r1',     description = 'r1 Module'     WHERE name = 'ToolboxTalk';
            UPDATE acm_modules SET name = 'app-r1', description = 'App r1 Module' WHERE name = 'app-ToolboxTalk';
        ");

            // Every row equal to ToolboxTalk reverts to r1, including any that held that value
            // before Up ran.
            Execute.Sql(@"
            UPDATE organisation_modules SET modules = 'r1' WHERE modules = 'ToolboxTalk';
        ");

            // The quotes are part of the match, so only whole quoted tokens inside preferences
            // change back.
            Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""ToolboxTalk""', '""r1""')
            WHERE preferences LIKE '%""ToolboxTalk""%';
        ");
        }
    }
}
