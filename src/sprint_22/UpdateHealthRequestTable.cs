/*
 * Adds type_of_illness_id referencing health_type_of_illness and turns supervisor_id into an
 * unsigned key referencing users.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// Its higher version makes FluentMigrator run it after the migrations creating the illness
    /// table and supervisor_id.
    /// </summary>
    [Migration(250904171512)]
    public class UpdateHealthRequestTable : Migration 
    {
        public override void Up()
        {
            Alter.Table("health_requests")
                .AddColumn("type_of_illness_id")
                .AsCustom("INT UNSIGNED")
                .Nullable();

            Create.ForeignKey("fk_type_of_illness_health")
                .FromTable("health_requests").ForeignColumn("type_of_illness_id")
                .ToTable("health_type_of_illness").PrimaryColumn("id");

            // Retyped before the key is added, since MySQL needs a foreign-key column to match the
            // referenced column's type.
            Alter.Table("health_requests")
                .AlterColumn("supervisor_id")
                .AsCustom("INT UNSIGNED")
                .Nullable();

            Create.ForeignKey("fk_supervisor_id_user")
                .FromTable("health_requests").ForeignColumn("supervisor_id")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Keys go first, before their columns are dropped or retyped back to signed INT.
            Delete.ForeignKey("fk_supervisor_id_user").OnTable("health_requests");
            Delete.ForeignKey("fk_type_of_illness_health").OnTable("health_requests");
            Delete.Column("type_of_illness_id").FromTable("health_requests");
            Alter.Column("supervisor_id").OnTable("health_requests").AsInt32().Nullable();
        }
    }
}
