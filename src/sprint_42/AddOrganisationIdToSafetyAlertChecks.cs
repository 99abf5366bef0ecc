/*
 * Adds a nullable organisation_id to safety_alert_checks and fills it from each check's parent
 * safety alert. Up does nothing when the column already exists, and Down removes the column only
 * if it is present.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260505103100, TransactionBehavior.Default)]
public class AddOrganisationIdToSafetyAlertChecks : Migration
{
    private const string TableName = "safety_alert_checks";
    private const string ColumnName = "organisation_id";

    public override void Up()
    {
        if (!Schema.Table(TableName).Column(ColumnName).Exists())
        {
            Alter.Table(TableName)
                .AddColumn(ColumnName).AsInt32().Nullable();

            // Safe-update mode rejects an UPDATE whose WHERE uses no key column, as the backfill
            // below does.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // This is an inner join, so checks with no matching alert stay NULL. For example, a
            // check whose alert has organisation_id 3 gets 3.
            Execute.Sql(@"
                UPDATE safety_alert_checks sac
                JOIN safety_alerts sa ON sac.safety_alert_id = sa.id
                SET sac.organisation_id = sa.organisation_id
                WHERE sac.organisation_id IS NULL;
            ");
        }
    }

    public override void Down()
    {
        if (Schema.Table(TableName).Column(ColumnName).Exists())
        {
            Delete.Column(ColumnName)
                .FromTable(TableName);
        }
    }
}
