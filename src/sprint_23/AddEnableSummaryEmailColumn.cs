/*
 * Adds enable_summary_email to organisation_preferences and drops it on rollback.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250926111600)]
    public class AddEnableSummaryEmailColumn : Migration
    {
        public override void Up()
        {
            // Existing rows receive the default false, but the column remains nullable, so readers
            // may still meet NULL.
            Alter.Table("organisation_preferences")
                .AddColumn("enable_summary_email").AsBoolean().WithDefaultValue(false).Nullable();
        }

        public override void Down()
        {
            Delete.Column("enable_summary_email").FromTable("organisation_preferences");
        }
    }
}
