/*
 * Links each health request to a company through a new patient_company_id column on
 * health_requests. Up adds the column, an ascending index on it, and a foreign key to
 * ptw_companies.id.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251015111015)]
    public class AddPatientCompanyIdColumnInHealthRequests : Migration
    {
        public override void Up()
        {
            // The column is nullable so that existing rows stay valid and so that the SetNull
            // delete rule can clear it.
            Alter.Table("health_requests")
                 .AddColumn("patient_company_id").AsCustom("INT UNSIGNED").Nullable();

            // Add index for faster filtering
            Create.Index("idx_health_requests_patient_company_id")
                  .OnTable("health_requests")
                  .OnColumn("patient_company_id").Ascending();

            // Add foreign key constraint
            Create.ForeignKey("fk_health_requests_patient_company_id")
                  .FromTable("health_requests").ForeignColumn("patient_company_id")
                  .ToTable("ptw_companies").PrimaryColumn("id")
                  .OnDelete(System.Data.Rule.SetNull)
                  .OnUpdate(System.Data.Rule.Cascade);
        }

        public override void Down()
        {
            // Down undoes Up in reverse order: it drops the key, then the index, then the column.
            Delete.ForeignKey("fk_health_requests_patient_company_id").OnTable("health_requests");
            Delete.Index("idx_health_requests_patient_company_id").OnTable("health_requests");
            Delete.Column("patient_company_id").FromTable("health_requests");
        }
    }
}
