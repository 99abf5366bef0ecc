/*
 * Adds a table holding one row per injured person for an incident, as migration version
 * 250803101113. FluentMigrator applies versions in ascending order, so this runs after the FIR
 * teams table (…112) and before the team members table (…114). Up creates the table with generic
 * column types, then links incident_id to incident_management_incidents and indexes it. It
 * finishes with raw SQL that narrows two columns to MySQL ENUMs. Down removes the constraint, the
 * index and the table, in that order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250803101113)]
    public class AddIncidentManagementFirInjuredDetailsTable : Migration
    {
        /// <summary>
        /// The raw SQL step must follow Create.Table because it alters existing columns. It is
        /// written in MySQL syntax and replaces the string types of injured_person_user_type and
        /// gender, adding a default of 'Employee' to the first.
        /// </summary>
        public override void Up()
        {
            // Inserts may omit status and the audit timestamps: status defaults to 1 and the
            // timestamps default to the database's current time. created_by and modified_by stay
            // null unless supplied.
            Create.Table("incident_management_injured_details")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("incident_id").AsInt32().NotNullable()
                .WithColumn("injured_person_user_type").AsString(50).NotNullable() // Employee/Contractor/Visitor
                .WithColumn("injured_happened_shift").AsString(50).Nullable()
                .WithColumn("user_id").AsInt32().Nullable()
                .WithColumn("company_name").AsString(255).Nullable()
                .WithColumn("person_name").AsString(255).Nullable()
                .WithColumn("gender").AsString(10).Nullable()
                .WithColumn("age").AsInt32().Nullable()
                .WithColumn("years_of_experience").AsInt32().Nullable()
                .WithColumn("years_in_the_process").AsInt32().Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable();

            // Foreign key constraints
            Create.ForeignKey("fk_injured_details_to_incidents")
                .FromTable("incident_management_injured_details").ForeignColumn("incident_id")
                .ToTable("incident_management_incidents").PrimaryColumn("id");

            // Index for performance
            Create.Index("idx_injured_details_incident_id")
                .OnTable("incident_management_injured_details")
                .OnColumn("incident_id");

            // Create ENUM types for better data integrity
            Execute.Sql(@"
                ALTER TABLE `incident_management_injured_details`
                MODIFY COLUMN `injured_person_user_type` ENUM('Employee', 'Contractor', 'Visitor') NOT NULL DEFAULT 'Employee',
                MODIFY COLUMN `gender` ENUM('Male', 'Female') NULL;
            ");
        }

        public override void Down()
        {
            // The foreign key is dropped before its index because MySQL will not drop an index
            // that a foreign key still needs.
            Delete.ForeignKey("fk_injured_details_to_incidents").OnTable("incident_management_injured_details");
            Delete.Index("idx_injured_details_incident_id").OnTable("incident_management_injured_details");
            Delete.Table("incident_management_injured_details");
        }
    }
}
