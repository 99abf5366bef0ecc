/*
 * Moves the R6 schema and its configuration to the LotoExecution name. Up drops the five foreign
 * keys, renames the state columns and the r6_id link column, renames both tables, and recreates
 * the keys under fk_loto_execution_ names so that constraint names match the new tables. It then
 * renames the catalogue rows, the organisation_modules entry and the strings in
 * organisation_preferences. Its version sorts before AddLotoDevicesModule, so it runs first. Down
 * repeats every step in reverse with the names swapped.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_59;

/// <summary>
/// Renames the legacy R6 module data model to LotoExecution:
/// Table rename: r6 -> loto_execution, r6_checks -> loto_execution_checks.
/// Column rename: r6_state -> loto_execution_state, r6_state_type_id ->
/// loto_execution_state_type_id, r6_id -> loto_execution_id.
/// Module rows and their preference and page flag references are renamed
/// so existing data keeps its relationships.
///
/// Forward : 260911100000
/// </summary>
[Migration(260911100000)]
public class RenameR6ToLotoExecution : Migration
{
    /// <summary>
    /// CHANGE COLUMN restates the full column definition. The types and NOT NULL given here must
    /// equal the current ones, or the columns are altered as well as renamed. MySQL commits each
    /// DDL statement on its own. If a statement in the first batch fails, the statements before it
    /// stay applied and the schema is left part-way between the two names.
    /// </summary>
    public override void Up()
    {
        // 1) Drop the foreign keys on the legacy tables, rename their columns
        //    and the tables themselves, and then recreate the keys pointing
        //    at the new tables.
        Execute.Sql(@"
            ALTER TABLE r6_checks
                DROP FOREIGN KEY fk_r6_checks_r6_id,
                DROP FOREIGN KEY fk_r6_checks_org_id;

            ALTER TABLE r6
                DROP FOREIGN KEY fk_r6_org_id,
                DROP FOREIGN KEY fk_r6_site_id,
                DROP FOREIGN KEY fk_r6_category_id;

            ALTER TABLE r6
                CHANGE COLUMN r6_state          loto_execution_state          VARCHAR(500)     NOT NULL,
                CHANGE COLUMN r6_state_type_id  loto_execution_state_type_id  INT UNSIGNED     NOT NULL;

            ALTER TABLE r6_checks
                CHANGE COLUMN r6_id loto_execution_id INT NOT NULL;

            RENAME TABLE r6        TO loto_execution;
            RENAME TABLE r6_checks TO loto_execution_checks;

            ALTER TABLE loto_execution
                ADD CONSTRAINT fk_loto_execution_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                ADD CONSTRAINT fk_loto_execution_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                ADD CONSTRAINT fk_loto_execution_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION;

            ALTER TABLE loto_execution_checks
                ADD CONSTRAINT fk_loto_execution_checks_loto_execution_id
                    FOREIGN KEY (loto_execution_id)
                    REFERENCES loto_execution (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                ADD CONSTRAINT fk_loto_execution_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION;
        ");

        // 2) Module seed rows. Safe to run on fresh DBs too — if the legacy
        //    rows do not exist the UPDATEs are no-ops.
        Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'LotoExecution', description = 'LotoExecution Module'
            WHERE name = 'r6';

            UPDATE acm_modules
            SET name = 'app-LotoExecution', description = 'App LotoExecution Module'
            WHERE name = 'app-r6';
        ");

        // 3) Organisation-level module assignment strings that hard-code the
        //    'r6' name.
        Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'LotoExecution'
            WHERE modules = 'r6';
        ");

        // 4) Organisation preferences that reference the old module name or
        //    include per-module page flags keyed by the legacy name.
        Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""r6""', '""LotoExecution""')
            WHERE preferences LIKE '%""r6""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R6UIDFormatOptions', 'LotoExecutionUIDFormatOptions')
            WHERE page_flags LIKE '%R6UIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R6TypeShortCode', 'LotoExecutionTypeShortCode')
            WHERE page_flags LIKE '%R6TypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'R6_SSC', 'LotoExecution_SSC')
            WHERE page_flags LIKE '%R6_SSC%';
        ");
    }

    /// <summary>
    /// Down drops the fk_loto_execution_ keys first so that, after the renames, they can be
    /// recreated under the fk_r6_ names. It matches rows by their current names only. Every
    /// LotoExecution catalogue row becomes r6 with the description 'r6 Module', including any added
    /// after Up ran.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE loto_execution_checks
                DROP FOREIGN KEY fk_loto_execution_checks_loto_execution_id,
                DROP FOREIGN KEY fk_loto_execution_checks_org_id;

            ALTER TABLE loto_execution
                DROP FOREIGN KEY fk_loto_execution_org_id,
                DROP FOREIGN KEY fk_loto_execution_site_id,
                DROP FOREIGN KEY fk_loto_execution_category_id;

            ALTER TABLE loto_execution
                CHANGE COLUMN loto_execution_state         r6_state          VARCHAR(500)  NOT NULL,
                CHANGE COLUMN loto_execution_state_type_id r6_state_type_id  INT UNSIGNED  NOT NULL;

            ALTER TABLE loto_execution_checks
                CHANGE COLUMN loto_execution_id r6_id INT NOT NULL;

            RENAME TABLE loto_execution        TO r6;
            RENAME TABLE loto_execution_checks TO r6_checks;

            ALTER TABLE r6
                ADD CONSTRAINT fk_r6_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                ADD CONSTRAINT fk_r6_site_id
                    FOREIGN KEY (site_id)
                    REFERENCES incident_locations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                ADD CONSTRAINT fk_r6_category_id
                    FOREIGN KEY (category_id)
                    REFERENCES category_configurations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION;

            ALTER TABLE r6_checks
                ADD CONSTRAINT fk_r6_checks_r6_id
                    FOREIGN KEY (r6_id)
                    REFERENCES r6 (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                ADD CONSTRAINT fk_r6_checks_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION;
        ");

        Execute.Sql(@"
            UPDATE acm_modules SET name = 'r6',     description = 'r6 Module'     WHERE name = 'LotoExecution';
            UPDATE acm_modules SET name = 'app-r6', description = 'App r6 Module' WHERE name = 'app-LotoExecution';
        ");

        // Only entries named exactly LotoExecution are renamed. app-LotoExecution is not looked
        // for in organisation_modules.
        Execute.Sql(@"
            UPDATE organisation_modules SET modules = 'r6' WHERE modules = 'LotoExecution';
        ");

        // In these C# verbatim strings, "" stands for one double quote, so the SQL searches for
        // "LotoExecution" with its quotes, and Up searches for "r6" the same way. A value "r6"
        // changes, while "r61" or an unquoted r6 does not. In LIKE, _ matches any single
        // character, so '%LotoExecution_SSC%' also matches LotoExecutionXSSC. REPLACE is literal,
        // so only the exact text with an underscore is rewritten.
        Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""LotoExecution""', '""r6""')
            WHERE preferences LIKE '%""LotoExecution""%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'LotoExecutionUIDFormatOptions', 'R6UIDFormatOptions')
            WHERE page_flags LIKE '%LotoExecutionUIDFormatOptions%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'LotoExecutionTypeShortCode', 'R6TypeShortCode')
            WHERE page_flags LIKE '%LotoExecutionTypeShortCode%';

            UPDATE organisation_preferences
            SET page_flags = REPLACE(page_flags, 'LotoExecution_SSC', 'R6_SSC')
            WHERE page_flags LIKE '%LotoExecution_SSC%';
        ");
    }
}
