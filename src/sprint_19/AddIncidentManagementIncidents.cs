/*
 * Creates three tables, for incidents, their checks and their approvers, and drops them again on
 * rollback. Up gives each table an identity primary key, audit columns for who created or modified
 * a row and when, and a TINYINT status that defaults to 1. The checks and approvers tables point
 * back to an incident only through a plain integer column, with no foreign key declared. Down
 * removes the same three tables.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// FluentMigrator orders migrations by this version number and records it once applied, so it
    /// must stay unique and unchanged after it has run.
    /// </summary>
    [Migration(250730143500)]
    public class AddIncidentManagementIncidents : Migration
    {
        public override void Up()
        {
            // uid is capped at 50 characters, while incident_description uses AsString() with no
            // length, so its size falls to the database provider's default string type.
            Create.Table("incident_management_incidents")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("incident_date_time").AsDateTime().NotNullable()
                .WithColumn("site_id").AsInt32().NotNullable()
                .WithColumn("uid").AsString(50).NotNullable()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("department_id").AsInt32().Nullable()
                .WithColumn("treatment_of_injury_id").AsInt32().NotNullable()
                .WithColumn("incident_description").AsString().NotNullable()
                .WithColumn("organisation_id").AsInt32().NotNullable()
                .WithColumn("reported_by").AsInt32().NotNullable()
                .WithColumn("status_id").AsInt32().NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // AsCustom writes LONGTEXT verbatim into the generated DDL, so the target database
            // must accept that type name.
            Create.Table("incident_management_incident_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("incident_management_incident_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.Table("incident_management_incident_approvers")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("incident_management_incident_id").AsInt32().NotNullable()
                .WithColumn("acm_role_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsInt32().Nullable()
                .WithColumn("is_approved").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("sequence").AsInt32().NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
        }

        public override void Down()
        {
            // No foreign keys link these tables, so the deletes can run in this order without a
            // constraint error.
            Delete.Table("incident_management_incidents");
            Delete.Table("incident_management_incident_checks");
            Delete.Table("incident_management_incident_approvers");
        }
    }
}
