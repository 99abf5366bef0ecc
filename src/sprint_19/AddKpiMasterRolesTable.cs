/*
 * Creates user_kpi_master_roles, which links user_kpi_master rows to acm_roles within an
 * organisation, with three foreign keys and an index on status; Down drops the index and then the
 * table.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// This version is higher than AddKpiMasterSitesTable's, so this migration runs after it;
    /// organisations, user_kpi_master and acm_roles must already exist for the foreign keys to be
    /// created.
    /// </summary>
    [Migration(250729112912)]
    public class AddKpiMasterRolesTable : Migration
    {
        public override void Up()
        {
            // created_on defaults to the current date and time and status to 1, so an insert needs
            // only the three id columns.
            Create.Table("user_kpi_master_roles")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("user_kpi_master_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("role_id").AsCustom("INT").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Foreign keys
            Create.ForeignKey()
                .FromTable("user_kpi_master_roles").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // These foreign keys are unnamed, so FluentMigrator generates their names; Down never
            // deletes them by name, and they are removed along with the table.
            Create.ForeignKey()
                .FromTable("user_kpi_master_roles").ForeignColumn("user_kpi_master_id")
                .ToTable("user_kpi_master").PrimaryColumn("id");

            // role_id is a signed INT, unlike the other id columns here, and must match the type
            // of acm_roles.id for this key to be created.
            Create.ForeignKey()
                .FromTable("user_kpi_master_roles").ForeignColumn("role_id")
                .ToTable("acm_roles").PrimaryColumn("id");

            // Indexes
            Create.Index("idx_user_kpi_master_roles_status")
                .OnTable("user_kpi_master_roles").OnColumn("status").Ascending()
                .WithOptions().NonClustered();
        }

        public override void Down()
        {
            Delete.Index("idx_user_kpi_master_roles_status").OnTable("user_kpi_master_roles");
            Delete.Table("user_kpi_master_roles");
        }
    }
}
