/*
 * Adds a nullable action_date datetime column to work_permit_extension_approvers, and drops it on
 * rollback.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250916104589, TransactionBehavior.Default)]
    public class AddActionDateColumnForWorkPermit : Migration
    {
        public override void Up()
        {
            // Because the column is nullable, existing approver rows get NULL and the ALTER needs
            // no default value.
            Alter.Table("work_permit_extension_approvers")
                .AddColumn("action_date").AsDateTime().Nullable();
        }

        public override void Down()
        {
            Delete.Column("action_date").FromTable("work_permit_extension_approvers");
        }
    }
}
