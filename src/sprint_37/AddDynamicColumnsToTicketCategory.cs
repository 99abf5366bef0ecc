/*
 * Adds two nullable columns to checklists for ticket grid display: a byte-sized flag and a column
 * name of up to ColumnSizeLimit (50) characters. Down removes them in reverse order.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// 2026-02-26 Migration to add dynamic columns to ticket category.
    /// </summary>
    [Migration(260226771214)]
    public class AddDynamicColumnsToTicketCategory : FluentMigrator.Migration
    {
        private const int ColumnSizeLimit = 50;

        public override void Up()
        {
            // Both columns are nullable, so existing rows get NULL and no default is needed.
            Alter.Table("checklists")
                .AddColumn("show_in_ticket_grid").AsByte().Nullable()
                .AddColumn("ticket_grid_column_name").AsString(ColumnSizeLimit).Nullable();
        }

        public override void Down()
        {
            Delete.Column("ticket_grid_column_name")
                .FromTable("checklists");

            Delete.Column("show_in_ticket_grid")
              .FromTable("checklists");
        }
    }
}
