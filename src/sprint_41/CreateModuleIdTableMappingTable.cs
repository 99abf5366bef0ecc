/*
 * Creates module_id_table_mapping, which pairs a module_id with a table name and the column in
 * that table holding the entity id; Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260429110800, TransactionBehavior.None)]
    public class CreateModuleIdTableMappingTable : Migration
    {
        public override void Up()
        {
            // No foreign key or unique key is declared, so a module can be mapped to several
            // tables and the same row can be repeated. Unlike the investigation tables,
            // modified_on refreshes itself on every UPDATE.
            Execute.Sql(@"
            CREATE TABLE module_id_table_mapping (
                id INT AUTO_INCREMENT PRIMARY KEY,
                module_id INT NOT NULL,
                table_name VARCHAR(255) NOT NULL,
                entity_id_column_name VARCHAR(255) NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                created_by INT NOT NULL,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
                modified_by INT NOT NULL,
                status TINYINT NOT NULL DEFAULT 1
            );
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DROP TABLE IF EXISTS module_id_table_mapping;
        ");
        }
    }
}
