/*
 * A FluentMigrator migration that adds composite indexes to four tables through raw ALTER TABLE
 * statements in Up and drops the same four by name in Down. The index names in both methods must
 * stay in step, or a rollback will fail on a missing index.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251027000000)]
    public class AddPtwIndex : Migration
    {
        public override void Up()
        {
            // The three equality-filter columns lead and created_on is descending, so this index
            // can serve a filter on the first three columns that is sorted newest first.
            Execute.Sql("ALTER TABLE permit_to_work ADD INDEX idx_ptw_org_status_site_created (organisation_id ASC, status ASC, site_id ASC, created_on DESC);");
            
            Execute.Sql("ALTER TABLE ptw_companies ADD INDEX idx_pc_active (status ASC, is_active ASC, id ASC);");
            
            Execute.Sql("ALTER TABLE permit_to_work_activity ADD INDEX idx_pwa_lookup (ptw_id ASC, ptw_activity_status ASC, status ASC);");
            Execute.Sql("ALTER TABLE incident_locations ADD INDEX idx_il_active (status ASC, is_active ASC, id ASC);");
        }

        public override void Down()
        {
            Execute.Sql("ALTER TABLE permit_to_work DROP INDEX idx_ptw_org_status_site_created;");
            Execute.Sql("ALTER TABLE ptw_companies DROP INDEX idx_pc_active;");
            Execute.Sql("ALTER TABLE permit_to_work_activity DROP INDEX idx_pwa_lookup;");
            Execute.Sql("ALTER TABLE incident_locations DROP INDEX idx_il_active;");
        }
    }
}
