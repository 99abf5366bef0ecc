/*
 * Adds three nullable columns to incidents: reported_by_type, company_name and contact_name.
 * reported_by_type is a MySQL ENUM that only accepts Employee, Contractor or Visitor. Down removes
 * all three columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(20250709192506)]
public class AddReportedByTypeRelatedColumnsToIncidents : Migration
{
    public override void Up()
    {
        Alter.Table("incidents")
            .AddColumn("reported_by_type").AsCustom("ENUM('Employee', 'Contractor', 'Visitor')").Nullable()
            .AddColumn("company_name").AsString(100).Nullable()
            .AddColumn("contact_name").AsString(100).Nullable();
        
    }

    public override void Down()
    {
        Delete.Column("reported_by_type").FromTable("incidents");
        Delete.Column("company_name").FromTable("incidents");
        Delete.Column("contact_name").FromTable("incidents");
    }
}
