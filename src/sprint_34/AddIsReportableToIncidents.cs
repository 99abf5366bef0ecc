/*
 * Adds a non-null boolean is_reportable column to incident_management_incidents, with the false
 * default filling every existing row; Down drops the column again.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(251222114500)]
    public class AddIsReportableToIncidents : Migration
    {
        public override void Up()
        {
            Alter.Table("incident_management_incidents")
                .AddColumn("is_reportable").AsBoolean().NotNullable().WithDefaultValue(false);
        }

        public override void Down()
        {
            Delete.Column("is_reportable").FromTable("incident_management_incidents");
        }
    }
}
