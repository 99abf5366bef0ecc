/*
 * Creates the asset_maintenance_roles table, where each row links an asset_maintenance record to
 * an acm_roles entry within an organisation, and then adds three foreign keys on those columns.
 * Audit columns follow, plus a status that defaults to 1. The keys are created only after the
 * table exists, and the tables they reference must already exist. Down drops the table, which
 * takes its foreign keys with it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23;

/// <summary>
/// FluentMigrator applies migrations in ascending version order, so this one runs after the sprint
/// 23 history table migration (250913172200).
/// </summary>
[Migration(250917142502)]
public class AddAssetMaintenanceRolesTables : Migration
{
    public override void Up()
    {
        Create.Table("asset_maintenance_roles")
            .WithColumn("id").AsInt32().PrimaryKey().Identity() // INT AUTO_INCREMENT
            .WithColumn("asset_maintenance_id").AsInt32().NotNullable()
            .WithColumn("acm_role_id").AsInt32().NotNullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable() // INT UNSIGNED
            .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

        // MySQL only accepts this key if organisation_id's INT UNSIGNED type matches
        // organisations.id.
        Create.ForeignKey("fk_amr_organisation")
            .FromTable("asset_maintenance_roles").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id");

        Create.ForeignKey("fk_amr_roles")
            .FromTable("asset_maintenance_roles").ForeignColumn("acm_role_id")
            .ToTable("acm_roles").PrimaryColumn("id");

        Create.ForeignKey("fk_amr_assetmaintenance")
            .FromTable("asset_maintenance_roles").ForeignColumn("asset_maintenance_id")
            .ToTable("asset_maintenance").PrimaryColumn("id");
    }

    public override void Down()
    {
        Delete.Table("asset_maintenance_roles");    
    }
}
