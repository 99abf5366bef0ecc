/*
 * Seeds seven visit types into visitor_visit_type for org_id 1, each with status 1. Down deletes
 * rows by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16;

[Migration(250613174515)]
public class InsertRecordInVisitTypeTable : Migration
    {
        public override void Up()
        {
            // Each call queues its own INSERT. Nothing checks for an existing row first, so a
            // second Up against the same data adds a second copy of each name unless a unique
            // index rejects it.
            Insert.IntoTable("visitor_visit_type").Row(new { name = "Interview Candidate", status = 1, org_id = 1 });
            Insert.IntoTable("visitor_visit_type").Row(new { name = "Service Provider", status = 1, org_id = 1 });
            Insert.IntoTable("visitor_visit_type").Row(new { name = "VIP Guest", status = 1, org_id = 1 });
            Insert.IntoTable("visitor_visit_type").Row(new { name = "Family Member", status = 1, org_id = 1 });
            Insert.IntoTable("visitor_visit_type").Row(new { name = "Government Official", status = 1, org_id = 1 });
            Insert.IntoTable("visitor_visit_type").Row(new { name = "Media/Press", status = 1, org_id = 1 });
            // The slash in this name and in Media/Press is stored literally.
            Insert.IntoTable("visitor_visit_type").Row(new { name = "Client/Customer", status = 1, org_id = 1 });
        }

        public override void Down()
        {
            // Deletion matches on name only, not org_id. It therefore removes rows with these
            // names for every organisation, including any that Up did not add.
            Delete.FromTable("visitor_visit_type").Row(new { name = "Interview Candidate" });
            Delete.FromTable("visitor_visit_type").Row(new { name = "Service Provider" });
            Delete.FromTable("visitor_visit_type").Row(new { name = "VIP Guest" });
            Delete.FromTable("visitor_visit_type").Row(new { name = "Family Member" });
            Delete.FromTable("visitor_visit_type").Row(new { name = "Government Official" });
            Delete.FromTable("visitor_visit_type").Row(new { name = "Media/Press" });
            Delete.FromTable("visitor_visit_type").Row(new { name = "Client/Customer" });
        }
    }
