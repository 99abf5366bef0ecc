/*
 * Registers 'rating' and 'score' as supported check types, each with a JSON config schema that
 * names the fields a check of that type carries. Down deletes both by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250809134500, TransactionBehavior.Default)]
    public class InsertRatingAndScoreConfig : Migration
    {
        public override void Up()
        {
            // Inside the verbatim string each doubled quote becomes one, so the stored schema is
            // plain JSON such as {"Check": "string", "Type": "rating", ...}. The Type field
            // repeats the row's name, and NOW() fills both timestamps.
            Execute.Sql(@"
                INSERT INTO checks_types_supported (name, created_on, modified_on, status, config_schema)
                VALUES 
                (
                    'rating',
                    NOW(),
                    NOW(),
                    1,
                    '{
                        ""Check"": ""string"",
                        ""Type"": ""rating"",
                        ""Value"": ""string"",
                        ""IsMandatory"": ""boolean""
                    }'
                ),
                (
                    'score',
                    NOW(),
                    NOW(),
                    1,
                    '{
                        ""Check"": ""string"",
                        ""Type"": ""score"",
                        ""Value"": ""string"",
                        ""IsMandatory"": ""boolean""
                    }'
                );
            ");
        }

        public override void Down()
        {
            Execute.Sql(@"
                DELETE FROM checks_types_supported
                WHERE name IN ('rating', 'score');
            ");
        }
    }
}
