/*
 * Adds a nullable department_id column to incidents and ties it to departments.id with a named
 * foreign key; Down removes them in reverse order.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    [Migration(20250702122506)]
    public class AddDepartmentIdToIncidents : Migration
    {
        public override void Up()
        {
            Alter.Table("incidents")
            .AddColumn("department_id").AsCustom("INT UNSIGNED").Nullable();

            // Runs after the column is added, since the key needs department_id to exist.
            Create.ForeignKey("fk_incidents_department_id")
                .FromTable("incidents").ForeignColumn("department_id")
                .ToTable("departments").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_incidents_department_id").OnTable("incidents");
            Delete.Column("department_id").FromTable("incidents");
        }
    }
}
