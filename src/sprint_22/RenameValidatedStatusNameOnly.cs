/*
 * Renames the old validated status names to Validated in three status lookup tables, changing only
 * the name column; Down renames them back. Its version number is higher than
 * RenameValidatedStatusWithSafeUpdate's, so that migration runs first, and its WHERE name IN
 * filters still see the old suffixed names.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250915163001, TransactionBehavior.Default)]
    public class RenameValidatedStatusNameOnly : Migration
    {
        public override void Up()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            Execute.Sql(@"
            UPDATE incident_management_incident_statuses
            SET name = 'Validated'
            WHERE name = 'Validated_1';
        ");

            // The investigation table's old name is Validate_2 rather than Validated_1. Down has
            // to restore the same string for each table.
            Execute.Sql(@"
            UPDATE incident_management_investigation_statuses
            SET name = 'Validated'
            WHERE name = 'Validate_2';
        ");

            Execute.Sql(@"
            UPDATE task_statuses
            SET name = 'Validated'
            WHERE name = 'Validated_1';
        ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");

        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Down renames every row named Validated, including any row that already carried that
            // name before Up.
            Execute.Sql(@"
            UPDATE incident_management_incident_statuses
            SET name = 'Validated_1'
            WHERE name = 'Validated';
        ");

            Execute.Sql(@"
            UPDATE incident_management_investigation_statuses
            SET name = 'Validate_2'
            WHERE name = 'Validated';
        ");

            Execute.Sql(@"
            UPDATE task_statuses
            SET name = 'Validated_1'
            WHERE name = 'Validated';
        ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }

}
