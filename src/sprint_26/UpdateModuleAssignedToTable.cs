/*
 * Adds two nullable text columns to module_assigned_to_preferences: an email address of up to 255
 * characters and a phone number of up to 50. Because both columns are nullable, existing rows stay
 * valid without a default, and Down removes both columns again.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    [Migration(251024112501)]
    public class UpdateModuleAssignedToTable : Migration
    {
        public override void Up()
        {
            Alter.Table("module_assigned_to_preferences")
                 .AddColumn("informed_to_email_address").AsString(255).Nullable()
                 .AddColumn("informed_to_phone_number").AsString(50).Nullable();
        }

        public override void Down()
        {
            Delete.Column("informed_to_email_address").FromTable("module_assigned_to_preferences");
            Delete.Column("informed_to_phone_number").FromTable("module_assigned_to_preferences");
        }
    }
}
