/*
 * Adds an optional contractor text column of up to 255 characters to work_permits and removes it
 * again on rollback.
 */
using FluentMigrator;
using IncidentReporter.Migrations.sprint_22;

namespace IncidentReporter.Migrations.sprint_22
{
    // Creates a chronological order (YYMMDDHHmmss)
    // 12:30:00 PM on 08-Sep-2025
    [Migration(250908123000)]
    public class AddContractorColumnToWorkPermits : Migration
    {
        public override void Up()
        {
            // Because the column is nullable, existing permits simply get null and no default
            // value is needed.
            Alter.Table("work_permits")
                 .AddColumn("contractor").AsString(255).Nullable();
        }

        public override void Down()
        {
            Delete.Column("contractor").FromTable("work_permits");
        }
    }
}
