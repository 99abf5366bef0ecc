/*
 * Registers a check type named 'number' in checks_types_supported, with status 1, a JSON config
 * schema and UTC timestamps. Down deletes every row with that name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250619121718)]
public class AddNumberChecksToCheckTypeSupportedTable : Migration
{
    public override void Up()
    {
        Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

        // Inside this interpolated verbatim string, {{ }} yields a literal brace and "" yields one
        // quote. The stored text is therefore a JSON object with the keys Check, Type, Value and
        // IsMandatory.
        var sql = $@"
                INSERT INTO checks_types_supported 
                (name, status, config_schema, created_on, modified_on)
                VALUES 
                (
                    'number', 
                    1, 
                    '{{
                        ""Check"": ""string"",
                        ""Type"": ""number"",
                        ""Value"": ""string"",
                        ""IsMandatory"": ""boolean""
                    }}', 
                    UTC_TIMESTAMP(), 
                    UTC_TIMESTAMP()
                );";

        Execute.Sql(sql);
        // The setting is restored only after the insert has run.
        Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
    }

    public override void Down()
    {
        // With SQL_SAFE_UPDATES on, MySQL may reject a DELETE whose WHERE does not filter on a key
        // column, so it is turned off around this statement.
        Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

        // The match is on name alone, so any duplicate 'number' rows are all removed.
        var sql = "DELETE FROM checks_types_supported WHERE name = 'number';";

        Execute.Sql(sql);

        Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
    }
}
