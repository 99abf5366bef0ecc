/*
 * Adds a nullable LONGTEXT transition_history column to risk_assessment_checks, and Down drops it.
 * Its version is the largest in this set, so it sorts after the others.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43;

[Migration(262105125900)]
public class AddTransitionHistoryToHiraChecks : Migration
{
    public override void Up()
    {
        Alter.Table("risk_assessment_checks")
            .AddColumn("transition_history").AsCustom("LONGTEXT").Nullable();
    }

    public override void Down()
    {
        Delete.Column("transition_history").FromTable("risk_assessment_checks");
    }
}
