/*
 * Adds a nullable TEXT pending_with column to the incidents table, and drops it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250912123456L)]
    public class AddPendingWithColumnInTickets : Migration
    {
        public override void Up()
        {
            Alter.Table("incidents")
                .AddColumn("pending_with").AsCustom("TEXT").Nullable();
        }

        public override void Down()
        {
            Delete.Column("pending_with").FromTable("incidents");
        }
    }
}
