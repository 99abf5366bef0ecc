/*
 * Adds a required created_source enum column to work_permit_categories and a nullable
 * closure_checks text column to work_permit_checks; Down drops both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(25_09_10_14_55_00)]
    public class AddCreatedSourceToWorkPermitCategories : Migration
    {
        public override void Up()
        {
            // Adding the column as NotNullable to a table that already has rows works because of
            // the default, which fills every existing row with 'User'.
            Alter.Table("work_permit_categories")
                .AddColumn("created_source").AsCustom("ENUM('User','System')")
                .NotNullable().WithDefaultValue("User");

            Alter.Table("work_permit_checks")
                .AddColumn("closure_checks").AsString(int.MaxValue).Nullable();
        }
        public override void Down()
        {
            Delete.Column("created_source").FromTable("work_permit_categories");
            Delete.Column("closure_checks").FromTable("work_permit_checks");
        }
    }
}
