/*
 * Registers the PPE Issuance V2 module in module_id_table_mapping, module_table_configs and
 * acm_app_modules_lookup, and Down deletes those rows again. Each insert is an INSERT ... SELECT
 * that finds module ids in acm_modules by name. It writes nothing when the named module is missing
 * or inactive, and NOT EXISTS skips rows that are already present, so Up can run again without
 * duplicating them. Its version sorts after RenameR9ToPpeIssuanceV2, whose acm_modules rename
 * produces the names these selects match.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261126100000)]
    public class AddPpeIssuanceV2ModuleSetup : Migration
    {
        public override void Up()
        {
            UpInsertModuleIdTableMapping();
            UpInsertModuleTableConfig();
            UpInsertAppModuleLookup();
        }

        public override void Down()
        {
            // Deletes in the reverse order of Up. Lookup rows are matched through joins on both
            // module names rather than by id.
            Execute.Sql(@"
            DELETE lookup FROM acm_app_modules_lookup lookup
            INNER JOIN acm_modules portal ON portal.id = lookup.acm_portal_module_id
            INNER JOIN acm_modules app ON app.id = lookup.acm_app_module_id
            WHERE portal.name = 'PPE Issuance V2'
              AND app.name = 'app-PPE Issuance V2';
        ");

            // Matches on table name alone, so every config row for ppe_issuance_v2 is removed,
            // whichever module it belongs to.
            Execute.Sql(@"
            DELETE FROM module_table_configs
            WHERE table_name = 'ppe_issuance_v2';
        ");

            Execute.Sql(@"
            DELETE mapping FROM module_id_table_mapping mapping
            INNER JOIN acm_modules am ON am.id = mapping.module_id
            WHERE am.name = 'PPE Issuance V2';
        ");
        }

        private void UpInsertModuleIdTableMapping()
        {
            // The literal 1s fill created_by, modified_by and status. NOT EXISTS tests for any
            // mapping of the module, not only this table, so a module that already has some
            // mapping gets no new row.
            Execute.Sql(@"
            INSERT INTO module_id_table_mapping
                (module_id, table_name, entity_id_column_name, created_by, modified_by, status)
            SELECT am.id,
                   'ppe_issuance_v2_checks',
                   'ppe_issuance_v2_id',
                   1,
                   1,
                   1
            FROM acm_modules am
            WHERE am.name = 'PPE Issuance V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM module_id_table_mapping mapping
                  WHERE mapping.module_id = am.id
              );
        ");
        }

        private void UpInsertModuleTableConfig()
        {
            // Points the module at ppe_issuance_v2 with uid as its name column, plus the checks
            // table, its id column and its JSON column. The insert is skipped if the module
            // already has any config row.
            Execute.Sql(@"
            INSERT INTO module_table_configs
                (acm_module_id, table_name, name_column, module_display_name,
                 checks_table, checks_id_column, checks_json_column,
                 status, created_by, modified_by)
            SELECT am.id,
                   'ppe_issuance_v2',
                   'uid',
                   'PPE Issuance',
                   'ppe_issuance_v2_checks',
                   'ppe_issuance_v2_id',
                   'checks',
                   1,
                   1,
                   1
            FROM acm_modules am
            WHERE am.name = 'PPE Issuance V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM module_table_configs mtc
                  WHERE mtc.acm_module_id = am.id
              );
        ");
        }

        private void UpInsertAppModuleLookup()
        {
            // A self-join of acm_modules pairs the portal module with its app- counterpart, and
            // both must be active. If either one is missing, the inner join yields no row and
            // nothing is inserted. NOT EXISTS checks for this exact pair.
            Execute.Sql(@"
            INSERT INTO acm_app_modules_lookup
                (acm_portal_module_id, acm_app_module_id, created_by, modified_by, status)
            SELECT portal.id,
                   app.id,
                   1,
                   1,
                   1
            FROM acm_modules portal
            INNER JOIN acm_modules app
                ON app.name = 'app-PPE Issuance V2'
               AND app.status = 1
            WHERE portal.name = 'PPE Issuance V2'
              AND portal.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM acm_app_modules_lookup lookup
                  WHERE lookup.acm_portal_module_id = portal.id
                    AND lookup.acm_app_module_id = app.id
              );
        ");
        }
    }
}
