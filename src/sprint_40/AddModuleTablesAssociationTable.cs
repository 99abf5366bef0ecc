/*
 * Creates module_table_configs, which maps an acm module id to a table_name, a name_column and a
 * display name; Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260417132100)]
    public class AddModuleTablesAssociationTable : Migration
    {
        public override void Up()
        {
            // The unique constraint allows at most one config row per acm_module_id. created_by
            // and modified_by have no default, so every insert must supply them. IF NOT EXISTS
            // leaves an existing table untouched even if its columns differ from these.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS module_table_configs (
                id                  INT             NOT NULL AUTO_INCREMENT PRIMARY KEY,
                acm_module_id       INT             NOT NULL,             
                table_name          VARCHAR(100)    NOT NULL,            
                name_column         VARCHAR(100)    NOT NULL,        
                module_display_name VARCHAR(100)    NOT NULL,          
                status              TINYINT(1)      NOT NULL DEFAULT 1,
                created_by          INT             NOT NULL,
                created_on          DATETIME        NOT NULL DEFAULT NOW(),
                modified_by         INT             NOT NULL,
                modified_on         DATETIME        NOT NULL DEFAULT NOW(),
 
                CONSTRAINT uq_module_table_config UNIQUE (acm_module_id)
            );
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS module_table_configs;
        ");
        }
    }
}
