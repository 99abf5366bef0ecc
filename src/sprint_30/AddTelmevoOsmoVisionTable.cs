/*
 * Creates the telmevo_osmovision table, which ties an asset, held by both its integer id and its
 * string uid, to an organisation and optionally to a site and a division. Both asset keys get
 * their own index for lookups. Down drops the table, and its indexes go with it.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251113131500)]
    public class AddTelmevoOsmoVisionTable : Migration
    {
        public override void Up()
        {
            // site_id and division_id may be null, but organisation_id is required. status
            // defaults to 1, and both timestamps default to the database's current time on insert.
            // No foreign keys are declared, so these ids are not checked against other tables.
            Create.Table("telmevo_osmovision")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("asset_id").AsInt32().NotNullable()
                .WithColumn("asset_uid").AsString(100).NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("division_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.Index("idx_osmovision_asset_id")
                .OnTable("telmevo_osmovision")
                .OnColumn("asset_id").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_osmovision_asset_uid")
                .OnTable("telmevo_osmovision")
                .OnColumn("asset_uid").Ascending()
                .WithOptions().NonClustered();
        }

        public override void Down()
        {
            Delete.Table("telmevo_osmovision");
        }
    }
}
