using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_60;

/// <summary>
/// Adds anonymous safety observation reporting support.
/// - safety_alerts.reported_by becomes nullable so anonymous reports can
///   persist without a creator user id.
/// - safety_alerts.is_anonymous is added with false as the safe default.
///   Existing rows stay non-anonymous.
///
/// Forward : 261005100000
/// </summary>
[Migration(261005100000)]
public class AddAnonymousReportingToSafetyAlerts : Migration
{
    /// <summary>
    /// The namespace is sprint_60, but the Migration attribute number is what decides the run
    /// order.
    /// </summary>
    private const string TableName = "safety_alerts";
    private const string IsAnonymousColumn = "is_anonymous";

    /// <summary>
    /// Both steps check the live schema first, so Up can be run again.
    /// </summary>
    public override void Up()
    {
        if (Schema.Table(TableName).Column("reported_by").Exists())
        {
            Execute.Sql(@"
                ALTER TABLE safety_alerts
                MODIFY COLUMN reported_by INT NULL;
            ");
        }

        // Existing rows get 0 from the default, which keeps them non-anonymous. NotNullable means
        // the application must always write an explicit value or rely on the default.
        if (!Schema.Table(TableName).Column(IsAnonymousColumn).Exists())
        {
            Alter.Table(TableName)
                .AddColumn(IsAnonymousColumn)
                .AsCustom("TINYINT(1)")
                .NotNullable()
                .WithDefaultValue(0);
        }
    }

    public override void Down()
    {
        if (Schema.Table(TableName).Column(IsAnonymousColumn).Exists())
        {
            Delete.Column(IsAnonymousColumn).FromTable(TableName);
        }

        // Anonymous rows get reported_by filled from created_by before NOT NULL is restored.
        // Otherwise the MODIFY would fail on the NULL values. This step cannot be undone: which
        // rows were anonymous is lost.
        if (Schema.Table(TableName).Column("reported_by").Exists())
        {
            Execute.Sql(@"
                UPDATE safety_alerts
                SET reported_by = created_by
                WHERE reported_by IS NULL;

                ALTER TABLE safety_alerts
                MODIFY COLUMN reported_by INT NOT NULL;
            ");
        }
    }
}
