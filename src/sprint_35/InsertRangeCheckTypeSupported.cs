/*
 * Adds 'range' as a supported check type, together with a JSON config_schema that maps each field
 * of a range check to its value type, with Unit, Min and Max under MetaData. Down removes it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260114140000)]
    public class InsertRangeCheckTypeSupported : Migration
    {
        /// <summary>
        /// Doubled quotes are verbatim-string escapes, so the stored JSON has ordinary double
        /// quotes. Both timestamps come from NOW(), and the user columns are left NULL.
        /// </summary>
        public override void Up()
        {
            // Insert only if 'range' doesn't already exist
            Execute.Sql(@"
            INSERT INTO checks_types_supported
            (
                name,
                created_on,
                modified_on,
                created_by,
                modified_by,
                status,
                config_schema
            )
            SELECT
                'range',
                NOW(),
                NOW(),
                NULL,
                NULL,
                1,
                '{
                    ""Check"": ""string"",
                    ""Type"": ""range"",
                    ""Value"": ""number"",
                    ""IsMandatory"": ""boolean"",
                    ""MetaData"": {
                        ""Unit"": ""string"",
                        ""Min"": ""number"",
                        ""Max"": ""number""
                    }
                }'
            WHERE NOT EXISTS (
                SELECT 1 FROM checks_types_supported WHERE name = 'range' AND status = 1
            );
        ");
        }

        /// <summary>
        /// Matches only active rows, so a 'range' row with another status, which would not have
        /// blocked Up, is left in place.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
            DELETE FROM checks_types_supported 
            WHERE name = 'range' AND status = 1;
        ");
        }
    }
}
