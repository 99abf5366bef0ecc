/*
 * Lets health_requests.department_id hold NULL, and Down makes it required again, keeping the INT
 * UNSIGNED type in both directions.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250829144230)]
    public class MakeDepartmentIdNullableInHealthRequests : Migration
    {
        public override void Up()
        {
            Alter.Column("department_id")
                .OnTable("health_requests")
                .AsCustom("INT UNSIGNED")
                .Nullable();
        }

        public override void Down()
        {
            // Rows that were left NULL after Up cannot satisfy NOT NULL, so department_id must be
            // filled in every row before this rollback.
            Alter.Column("department_id")
                .OnTable("health_requests")
                .AsCustom("INT UNSIGNED")
                .NotNullable();
        }
    }
}
