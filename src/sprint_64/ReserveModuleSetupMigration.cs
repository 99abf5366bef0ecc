/*
 * Registers a module's table in three lookup tables by inserting rows derived from acm_modules: a
 * checks-table mapping, a table config, and a link from the portal module to its "app-" module.
 * Each INSERT reads the active module row by name and skips when a matching row already exists, so
 * a rerun adds no duplicates. Down deletes these rows by module name or table name.
 */
namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    using FluentMigrator;

    public abstract class ReserveModuleSetupMigration : Migration
    {
        protected abstract string ModuleName { get; }
        protected abstract string TableName { get; }
        protected abstract string DisplayName { get; }

        private string AppModuleName => "app-" + this.ModuleName;
        private string ChecksTable => this.TableName + "_checks";
        private string IdColumn => this.TableName + "_id";
        /// <summary>
        /// This SQL fragment holds the FROM and WHERE for the active module. It ends mid-condition
        /// so that the caller can append AND clauses. If no active row has ModuleName, the first
        /// two INSERTs add nothing.
        /// </summary>
        private string ActiveModule =>
            "\r\n            FROM acm_modules am\r\n            WHERE am.name = '" + this.ModuleName + "'\r\n              AND am.status = 1";

        public override void Up()
        {
            // The first two NOT EXISTS tests check the module id only, so any existing mapping or
            // config for the module blocks the insert even if it names another table. The lookup
            // insert needs both the portal module and the app module to be active.
            this.Execute.Sql($@"
            INSERT INTO module_id_table_mapping
                (module_id, table_name, entity_id_column_name, created_by, modified_by, status)
            SELECT am.id, '{this.ChecksTable}', '{this.IdColumn}', 1, 1, 1
            {this.ActiveModule}
              AND NOT EXISTS (
                  SELECT 1 FROM module_id_table_mapping mapping
                  WHERE mapping.module_id = am.id);

            INSERT INTO module_table_configs
                (acm_module_id, table_name, name_column, module_display_name,
                 checks_table, checks_id_column, checks_json_column,
                 status, created_by, modified_by)
            SELECT am.id, '{this.TableName}', 'uid', '{this.DisplayName}',
                   '{this.ChecksTable}', '{this.IdColumn}', 'checks', 1, 1, 1
            {this.ActiveModule}
              AND NOT EXISTS (
                  SELECT 1 FROM module_table_configs mtc
                  WHERE mtc.acm_module_id = am.id);

            INSERT INTO acm_app_modules_lookup
                (acm_portal_module_id, acm_app_module_id, created_by, modified_by, status)
            SELECT am.id, app.id, 1, 1, 1
            FROM acm_modules am
            INNER JOIN acm_modules app
                ON app.name = '{this.AppModuleName}'
               AND app.status = 1
            WHERE am.name = '{this.ModuleName}'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1 FROM acm_app_modules_lookup lookup
                  WHERE lookup.acm_portal_module_id = am.id
                    AND lookup.acm_app_module_id = app.id);");
        }

        public override void Down()
        {
            // Unlike Up, these deletes ignore status, and the config delete matches table_name
            // alone, so every config row for TableName is removed.
            this.Execute.Sql($@"
            DELETE lookup FROM acm_app_modules_lookup lookup
            INNER JOIN acm_modules portal ON portal.id = lookup.acm_portal_module_id
            INNER JOIN acm_modules app ON app.id = lookup.acm_app_module_id
            WHERE portal.name = '{this.ModuleName}'
              AND app.name = '{this.AppModuleName}';

            DELETE FROM module_table_configs
            WHERE table_name = '{this.TableName}';

            DELETE mapping FROM module_id_table_mapping mapping
            INNER JOIN acm_modules am ON am.id = mapping.module_id
            WHERE am.name = '{this.ModuleName}';");
        }
    }
}
