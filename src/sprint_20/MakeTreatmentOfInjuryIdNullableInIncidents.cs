/*
 * Lets incident_management_incidents.treatment_of_injury_id hold NULL, so incidents can be stored
 * without it. Down makes the column NOT NULL again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250810114200, TransactionBehavior.Default)]
    public class MakeTreatmentOfInjuryIdNullableInIncidents : Migration
    {
        public override void Up()
        {
            // MODIFY COLUMN restates the full column definition, so the INT type is repeated
            // alongside the new NULL.
            Execute.Sql(@"
                ALTER TABLE incident_management_incidents
                MODIFY COLUMN treatment_of_injury_id INT NULL;
            ");
        }

        public override void Down()
        {
            // ⚠ Reverting back only works if no NULLs exist
            Execute.Sql(@"
                ALTER TABLE incident_management_incidents
                MODIFY COLUMN treatment_of_injury_id INT NOT NULL;
            ");
        }
    }
}
