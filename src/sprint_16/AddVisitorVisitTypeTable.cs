/*
 * Creates the visitor_visit_type lookup table of named visit types, optionally tied to an org_id,
 * and drops it on rollback. Its version number is the lowest of the three, so it is applied before
 * visitors_visiting_records, whose visit_type references its id.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250613171802L)]
    public class AddVisitorVisitTypeTable : Migration
    {
        public override void Up()
        {
            Create.Table("visitor_visit_type")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("name").AsString(100).NotNullable()
                .WithColumn("org_id").AsInt32().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsByte().WithDefaultValue(1);
        }
        public override void Down()
        {
            // On rollback, migrations are undone in descending version order, so the referencing
            // visitors_visiting_records table is already gone.
            Delete.Table("visitor_visit_type");
        }
    }
}
