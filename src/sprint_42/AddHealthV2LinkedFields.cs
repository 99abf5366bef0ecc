/*
 * Adds three nullable integer columns, patient_type, patient_id and linked_incident_id, to
 * health_requests_v2, and Down removes them one at a time.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260504100000, TransactionBehavior.Default)]
public class AddHealthV2LinkedFields : Migration
{
    public override void Up()
    {
        // The columns are nullable, so existing rows take NULL and the ALTER needs no default
        // values.
        Alter.Table("health_requests_v2")
            .AddColumn("patient_type")         .AsInt32().Nullable()
            .AddColumn("patient_id")           .AsInt32().Nullable()
            .AddColumn("linked_incident_id")   .AsInt32().Nullable();
    }

    public override void Down()
    {
        Delete.Column("patient_type")      .FromTable("health_requests_v2");
        Delete.Column("patient_id")        .FromTable("health_requests_v2");
        Delete.Column("linked_incident_id").FromTable("health_requests_v2");
    }
}
