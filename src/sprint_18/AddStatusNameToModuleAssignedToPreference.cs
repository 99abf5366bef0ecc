/*
 * Adds a nullable status_name text column of up to 50 characters to
 * module_assigned_to_preferences, with existing rows getting null; Down drops the column along
 * with any values stored in it.
 */
using FluentMigrator;
namespace IncidentReporter.Migrations.Migrations.sprint_18;

[Migration(250728223344)]
public class AddStatusNameToModuleAssignedToPreference : FluentMigrator.Migration
{
    public override void Up()
    {
        Alter.Table("module_assigned_to_preferences")
            .AddColumn("status_name").AsString(50).Nullable().WithDefaultValue(null);
    }

    public override void Down()
    {
        Delete.Column("status_name").FromTable("module_assigned_to_preferences");
    }
}
