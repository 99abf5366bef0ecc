/*
 * Reshapes the PPE tables. Up drops return_expected_by from ppe_issues when present, renames the
 * Cancelled status to Rejected, adds a nullable ppe_due_date to issued items, and adds nullable
 * year, month and day return period columns to organisation PPE items. Down re-adds
 * return_expected_by when missing and drops the added columns.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(251223161740)]
    public sealed class UpdatePpeTables : Migration
    {
        private const string TableName = "ppe_issues";
        private const string StatusTable = "ppe_org_statuses";
        private const string ColumnName = "return_expected_by";
        private const string ItemTableName = "ppe_issued_items";
        private const string OrgPpeItemTable = "organisation_ppe_items";
        public override void Up()
        {
            // The existence check lets Up run on databases where the column was already removed.
            if (Schema.Table(TableName).Column(ColumnName).Exists())
            {
                Delete.Column(ColumnName)
                      .FromTable(TableName);
            }

            // Renames every status row named exactly Cancelled, across all organisations, changing
            // its display name too.
            Execute.Sql(@"
            UPDATE ppe_org_statuses
            SET status_name = 'Rejected',
                status_display_name = 'Rejected'
            WHERE status_name = 'Cancelled'
        ");

            Alter.Table(ItemTableName)
                 .AddColumn("ppe_due_date").AsDateTime().Nullable();

            Alter.Table(OrgPpeItemTable)
                 .AddColumn("return_period_years").AsInt32().Nullable()
                 .AddColumn("return_period_months").AsInt32().Nullable()
                 .AddColumn("return_period_days").AsInt32().Nullable();
        }

        public override void Down()
        {

            if (!Schema.Table(TableName).Column(ColumnName).Exists())
            {

                // The column comes back empty; values Up dropped are not restored.
                Alter.Table(TableName)
                     .AddColumn(ColumnName).AsDateTime().Nullable();
                // ppe_due_date is dropped only on this branch, when return_expected_by was absent.
                Delete.Column("ppe_due_date").FromTable(ItemTableName);
            }

            // Runs on every Down regardless of the check above.
            Delete.Column("return_period_years").Column("return_period_months").Column("return_period_days")
                  .FromTable(OrgPpeItemTable);

        }
    }
}
