/*
 * Adds a nullable project_id column to incidents, inspections and work_permits; Down drops it from
 * all three.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_50
{
    [Migration(260716100000)]
    public class AlterIncidentsInspectionsWorkPermitsAddProjectId : Migration
    {
        public override void Up()
        {
            // Existing rows get NULL. The column is a signed INT like projects.id, but no foreign
            // key or index is added, so values are not checked against projects and lookups by
            // project_id are not indexed.
            Execute.Sql(@"
            ALTER TABLE incidents 
            ADD COLUMN project_id INT NULL;
            
            ALTER TABLE inspections
            ADD COLUMN project_id INT NULL;
            
            ALTER TABLE work_permits
            ADD COLUMN project_id INT NULL;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE incidents 
            DROP COLUMN project_id;
            
            ALTER TABLE inspections
            DROP COLUMN project_id;
            
            ALTER TABLE work_permits
            DROP COLUMN project_id;
        ");
        }
    }
}
