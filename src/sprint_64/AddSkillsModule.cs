/*
 * Registers a Skills module: two acm_modules rows, one organisation_modules row and one
 * module_table_configs row pointing at the skills table. Each insert is guarded by NOT EXISTS, so
 * running Up again does not duplicate rows. The last two inserts look up the active Skills row in
 * acm_modules, so InsertAcmModule must run before them. This migration's number is higher than
 * that of CreateSkillsTables, so the skills table is created first.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261112100500)]
    public class AddSkillsModule : Migration
    {
        public override void Up()
        {
            InsertAcmModule("Skills", "Skills Module");
            InsertAcmModule("app-Skills", "App Skills Module");
            InsertOrganisationModule();
            InsertModuleTableConfig();
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value stays inside a single-quoted MySQL
        /// literal; for example, O'Neil becomes O''Neil. A null input short-circuits the whole
        /// chain and returns null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        private void InsertAcmModule(string name, string description)
        {
            name = EscapeSqlLiteral(name);
            description = EscapeSqlLiteral(description);

            // The row is inserted only when no active row (status 1) with this name exists. An
            // inactive row with the same name does not block it, so a new active row can appear
            // beside it.
            Execute.Sql($@"
                INSERT INTO acm_modules
                    (name, description, status)
                SELECT '{name}',
                       '{description}',
                       1
                WHERE NOT EXISTS (
                    SELECT 1
                    FROM acm_modules
                    WHERE name = '{name}'
                      AND status = 1
                );
            ");
        }

        private void InsertOrganisationModule()
        {
            // Reuses the acm_modules id as organisation_modules.id, tying the two rows by id. The
            // entry is marked not mandatory, visible and at position 0. Nothing is inserted if
            // there is no active Skills module row.
            Execute.Sql(@"
                INSERT INTO organisation_modules
                    (id, modules, is_mandatory, is_visible, position)
                SELECT am.id,
                       am.name,
                       0,
                       1,
                       0
                FROM acm_modules am
                WHERE am.name = 'Skills'
                  AND am.status = 1
                  AND NOT EXISTS (
                      SELECT 1
                      FROM organisation_modules om
                      WHERE om.modules = am.name
                  );
            ");
        }

        private void InsertModuleTableConfig()
        {
            // Points the Skills module at the skills table, with name as its display column, and
            // records user id 1 as creator and modifier. The guard checks only the module id, so
            // an existing config for that module blocks the insert even if it names another table.
            Execute.Sql(@"
                INSERT INTO module_table_configs
                    (acm_module_id, table_name, name_column, module_display_name,
                     status, created_by, modified_by)
                SELECT am.id,
                       'skills',
                       'name',
                       'Skills',
                       1,
                       1,
                       1
                FROM acm_modules am
                WHERE am.name = 'Skills'
                  AND am.status = 1
                  AND NOT EXISTS (
                      SELECT 1
                      FROM module_table_configs mtc
                      WHERE mtc.acm_module_id = am.id
                  );
            ");
        }

        /// <summary>
        /// Rows are deleted in the reverse order of the inserts. Each delete matches by name, so it
        /// also removes matching rows that Up did not create.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
                DELETE FROM module_table_configs
                WHERE table_name = 'skills';
            ");

            Execute.Sql(@"
                DELETE FROM organisation_modules
                WHERE modules = 'Skills';
            ");

            Execute.Sql(@"
                DELETE FROM acm_modules
                WHERE name IN (
                    'Skills',
                    'app-Skills'
                );
            ");
        }
    }
}
