/*
 * Creates the process_lists table plus three link tables that tie health requests and incidents to
 * process lists, and incidents to assets. Each link table is an identity-keyed row holding two
 * integer references, the same audit columns as process_lists and a TINYINT status defaulting to
 * 1. Up creates each table before the foreign keys that point at it, so process_lists exists by
 * the time both process link tables reference it. Down reverses this, dropping all six foreign
 * keys before any table so no drop is blocked by a constraint from this migration.
 */
using FluentMigrator;
using FluentMigrator.Builders.Alter.Table;
using FluentMigrator.Builders.Create.Table;

namespace IncidentReporter.Migrations.Migrations.sprint_25;

/// <summary>
/// FluentMigrator applies migrations in ascending version order, so this one, having a lower number
/// than AddDateColumnToPtwStatsTables, runs before it.
/// </summary>
[Migration(251010174500)]
public class AddProcessListsAndAssociationsTables : Migration
{
    public override void Up()
    {
        // Audit columns: created_on and created_by have no default, so every insert must supply
        // them, while modified_on and modified_by may stay null.
        Create.Table("process_lists")
            .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
            .WithColumn("process_name")
                .AsString(255)
                .NotNullable()
            .WithColumn("organisation_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("created_on")
                .AsDateTime()
                .NotNullable()
            .WithColumn("created_by")
                .AsInt32()
                .NotNullable()
            .WithColumn("modified_on")
                .AsDateTime()
                .Nullable()
            .WithColumn("modified_by")
                .AsInt32()
                .Nullable()
            .WithColumn("status")
                .AsCustom("TINYINT")
                .NotNullable()
                .WithDefaultValue(1);

        // Each row pairs one health request with one process list, and both references are
        // required.
        Create.Table("health_request_processes")
            .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
            .WithColumn("health_request_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("process_list_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("created_on")
                .AsDateTime()
                .NotNullable()
            .WithColumn("created_by")
                .AsInt32()
                .NotNullable()
            .WithColumn("modified_on")
                .AsDateTime()
                .Nullable()
            .WithColumn("modified_by")
                .AsInt32()
                .Nullable()
            .WithColumn("status")
                .AsCustom("TINYINT")
                .NotNullable()
                .WithDefaultValue(1);
        
        // Needs health_requests, which this migration does not create, to exist with an id column
        // before Up runs, or this step fails.
        Create.ForeignKey("fk_health_process_health")
            .FromTable("health_request_processes")
            .ForeignColumn("health_request_id")
            .ToTable("health_requests")
            .PrimaryColumn("id");

        // Declared after both tables exist; moving it above the process_lists creation would make
        // it reference a missing table.
        Create.ForeignKey("fk_health_process_process_list")
            .FromTable("health_request_processes")
            .ForeignColumn("process_list_id")
            .ToTable("process_lists")
            .PrimaryColumn("id");

        Create.Table("incident_management_incident_processes")
            .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
            .WithColumn("incident_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("process_list_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("created_on")
                .AsDateTime()
                .NotNullable()
            .WithColumn("created_by")
                .AsInt32()
                .NotNullable()
            .WithColumn("modified_on")
                .AsDateTime()
                .Nullable()
            .WithColumn("modified_by")
                .AsInt32()
                .Nullable()
            .WithColumn("status")
                .AsCustom("TINYINT")
                .NotNullable()
                .WithDefaultValue(1);

        // Targets incident_management_incidents, which this migration does not create, so that
        // table must already exist.
        Create.ForeignKey("fk_incident_process_incident")
            .FromTable("incident_management_incident_processes")
            .ForeignColumn("incident_id")
            .ToTable("incident_management_incidents")
            .PrimaryColumn("id");

        Create.ForeignKey("fk_incident_process_process_list")
            .FromTable("incident_management_incident_processes")
            .ForeignColumn("process_list_id")
            .ToTable("process_lists")
            .PrimaryColumn("id");
        
        // Links incidents to assets with the same audit and status columns; asset_id alone is INT
        // UNSIGNED, unlike the signed incident_id, because its foreign key to assets.id needs
        // matching column types.
        Create.Table("incident_management_incident_assets")
            .WithColumn("id")
                .AsInt32()
                .PrimaryKey()
                .Identity()
            .WithColumn("incident_id")
                .AsInt32()
                .NotNullable()
            .WithColumn("asset_id")
                .AsCustom("INT UNSIGNED")
                .NotNullable()
            .WithColumn("created_on")
                .AsDateTime()
                .NotNullable()
            .WithColumn("created_by")
                .AsInt32()
                .NotNullable()
            .WithColumn("modified_on")
                .AsDateTime()
                .Nullable()
            .WithColumn("modified_by")
                .AsInt32()
                .Nullable()
            .WithColumn("status")
                .AsCustom("TINYINT")
                .NotNullable()
                .WithDefaultValue(1);

        Create.ForeignKey("fk_incident_asset_incident")
            .FromTable("incident_management_incident_assets")
            .ForeignColumn("incident_id")
            .ToTable("incident_management_incidents")
            .PrimaryColumn("id");

        // Fails if the type of assets.id differs from the INT UNSIGNED asset_id column.
        Create.ForeignKey("fk_incident_asset_asset")
            .FromTable("incident_management_incident_assets")
            .ForeignColumn("asset_id")
            .ToTable("assets")
            .PrimaryColumn("id");
    }

    /// <summary>
    /// Undoes Up in reverse, foreign keys first and then tables, and any rows in the four tables
    /// are lost.
    /// </summary>
    public override void Down()
    {
        // Each constraint is removed by the name given in Up, so a key renamed there must be
        // renamed here too.
        Delete.ForeignKey("fk_health_process_health")
            .OnTable("health_request_processes");
        Delete.ForeignKey("fk_health_process_process_list")
            .OnTable("health_request_processes");
        
        Delete.ForeignKey("fk_incident_process_incident")
            .OnTable("incident_management_incident_processes");
        Delete.ForeignKey("fk_incident_process_process_list")
            .OnTable("incident_management_incident_processes");
        
        Delete.ForeignKey("fk_incident_asset_incident")
            .OnTable("incident_management_incident_assets");
        Delete.ForeignKey("fk_incident_asset_asset")
            .OnTable("incident_management_incident_assets");

        // process_lists goes last, after both tables whose foreign keys referenced it.
        Delete.Table("incident_management_incident_assets");
        Delete.Table("incident_management_incident_processes");
        Delete.Table("health_request_processes");
        Delete.Table("process_lists");
    }
}
