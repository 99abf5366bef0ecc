/*
 * Up adds one acm_modules row named KPI with status 1. Down deletes every row whose name is KPI,
 * not only the one Up inserted.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250730101112)]
    public class InsertKpiModules : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                INSERT INTO acm_modules (name, description, status) 
                VALUES 
                    ('KPI', 'Module for managing KPI-related configurations and evaluations', 1)");
        }

        public override void Down()
        {
            Execute.Sql(@"
                DELETE FROM acm_modules 
                WHERE name IN ('KPI');");
        }
    }
}
