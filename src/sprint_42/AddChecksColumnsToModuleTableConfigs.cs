/*
 * Adds three nullable columns to module_table_configs that name, for each row, a checks table, its
 * foreign-key column and its JSON column. Down drops the same three.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260504103100, TransactionBehavior.Default)]
public class AddChecksColumnsToModuleTableConfigs : Migration
{
    public override void Up()
    {
        // The three columns are added in one ALTER, so MySQL applies them together. They allow
        // NULL, so existing rows get no values and must be filled separately.
        Execute.Sql(@"
            ALTER TABLE module_table_configs
            ADD COLUMN checks_table       VARCHAR(100) NULL
                COMMENT 'Checks table name, e.g. fir_checks, investigation_checks',
            ADD COLUMN checks_id_column   VARCHAR(100) NULL
                COMMENT 'FK column in checks table, e.g. fir_id, investigation_id',
            ADD COLUMN checks_json_column VARCHAR(100) NULL
                COMMENT 'Column holding the JSON, e.g. checks';
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE module_table_configs
            DROP COLUMN checks_table,
            DROP COLUMN checks_id_column,
            DROP COLUMN checks_json_column;
        ");
    }
}
