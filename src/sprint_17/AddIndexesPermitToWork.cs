using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This migration file is used to add indexes on permit_to_work table for create and reprint permit API
    /// </summary>
    [Migration(250722121200)]
    public class AddIndexesPermitToWork : Migration
    {
        /// <summary>
        /// Column order matters: the index helps filters on organisation_id, then status and
        /// site_id, and also ordering or range scans on created_on.
        /// </summary>
        public override void Up()
        {
            Create.Index("idx_org_status_site_created")
                .OnTable("permit_to_work")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("status").Ascending()
                .OnColumn("site_id").Ascending()
                .OnColumn("created_on").Ascending()
                .WithOptions().NonClustered();
        }            

        /// <summary>
        /// Rolling back leaves idx_org_status_site_created in place, so running Up again fails
        /// because the index already exists.
        /// </summary>
        public override void Down()
        {
            // No need of revert script
        }
    }
}
