/*
 * Links incidents to work permits through a new optional work_permit_id column backed by a foreign
 * key, and reverses both steps on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.DAL.Migrations
{
    // This timestamp format creates a chronological order (YYMMDDHHmmss)
    // 01:02:03 AM on 23-Feb-2026
    [Migration(260223010203)]
    public class AddWorkPermitIdToIncidents : Migration
    {
        public override void Up()
        {
            Alter.Table("incidents")
                 .AddColumn("work_permit_id").AsInt32().Nullable();

            // The key needs work_permits.id to exist already, and because nulls are allowed,
            // incidents without a permit still satisfy it.
            Create.ForeignKey("fk_incidents_work_permit_id")
                  .FromTable("incidents").ForeignColumn("work_permit_id")
                  .ToTable("work_permits").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign key is removed first because the column cannot be dropped while a
            // constraint still references it.
            Delete.ForeignKey("fk_incidents_work_permit_id").OnTable("incidents");
            Delete.Column("work_permit_id").FromTable("incidents");
        }
    }
}
