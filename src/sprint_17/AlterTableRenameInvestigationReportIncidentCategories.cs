/*
 * Renames the investigation incident categories table by dropping report from its name; Down
 * renames it back, and the rows move with the table both ways.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250803130600)]
public class AlterTableRenameInvestigationReportIncidentCategories : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE incident_management_investigation_report_incident_categories 
            RENAME TO incident_management_investigation_incident_categories;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE incident_management_investigation_incident_categories 
            RENAME TO incident_management_investigation_report_incident_categories;
        ");
    }
}
