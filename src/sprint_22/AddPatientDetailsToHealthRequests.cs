/*
 * Adds four patient columns to health_requests, which are a required patient type and an optional
 * name, company and id, and Down removes the same four.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
  [Migration(250829101112)]
    public class AddPatientDetailsToHealthRequests : Migration
    {
        public override void Up()
        {
            // patient_type is NOT NULL with a default, so rows that already exist receive
            // 'Employee' when the column is added.
            Alter.Table("health_requests")
                .AddColumn("patient_type").AsCustom("ENUM('Employee','Contractor','Visitor')").NotNullable().WithDefaultValue("Employee")
                .AddColumn("patient_name").AsString(255).Nullable()
                .AddColumn("patient_company").AsString(255).Nullable()
                .AddColumn("patient_id").AsInt32().Nullable();
        }

        /// <summary>
        /// Dropping the columns discards any patient data stored in them.
        /// </summary>
        public override void Down()
        {
            Delete.Column("patient_type").FromTable("health_requests");
            Delete.Column("patient_name").FromTable("health_requests");
            Delete.Column("patient_company").FromTable("health_requests");
            Delete.Column("patient_id").FromTable("health_requests");
        }
    }
}
