/*
 * Creates three tables for embedding external dashboards: a catalogue of dashboards, the charts
 * inside each dashboard, and per-organisation access grants. Charts and access rows both point at
 * master_dashboards through foreign keys, so Up creates that table first and Down drops it last.
 * Unique indexes allow one row per full-dashboard uuid, one per dashboard and chart pair, and one
 * per organisation and dashboard pair.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_46
{
    /// <summary>
    /// FluentMigrator orders and records migrations by this number, so this one runs after the
    /// sprint_45 migration (260528100000) and before the lifecycle tables (260618120000).
    /// </summary>
    [Migration(260618024000)]
    public class AddSupersetEmbedTables : Migration
    {
        public override void Up()
        {
            // ======================================================
            // master_dashboards
            // Superset dashboards surfaced to organisations.
            // Each dashboard corresponds to a single 'full dashboard' Guest Token wrapper
            // (superset_full_dashboard_uuid) which grants iframe access to all its charts.
            // ======================================================
            Create.Table("master_dashboards")
                  .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                  .WithColumn("name").AsString(255).NotNullable()
                  .WithColumn("description").AsCustom("TEXT").Nullable()
                  .WithColumn("superset_full_dashboard_uuid").AsString(36).NotNullable()
                  .WithColumn("superset_full_embed_uuid").AsString(36).NotNullable()
                  .WithColumn("category").AsString(255).Nullable()
                  .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                  .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                  .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                  .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                  .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable();

            // Inserting a second row with the same superset_full_dashboard_uuid fails here;
            // superset_full_embed_uuid has no such index, so two dashboards may share an embed
            // uuid.
            Create.Index("uq_master_dashboards_full_dashboard_uuid")
                  .OnTable("master_dashboards")
                  .OnColumn("superset_full_dashboard_uuid").Ascending()
                  .WithOptions()
                  .Unique();

            // ======================================================
            // master_dashboard_charts
            // Charts within a dashboard. Each chart has its own Guest Token wrapper
            // (superset_wrapper_uuid) used when building the per-chart embed URL.
            // ======================================================
            Create.Table("master_dashboard_charts")
                  .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                  .WithColumn("master_dashboard_id").AsCustom("INT UNSIGNED").NotNullable()
                  .WithColumn("superset_chart_id").AsInt32().NotNullable()
                  .WithColumn("superset_wrapper_uuid").AsString(36).NotNullable()
                  .WithColumn("chart_name").AsString(255).NotNullable()
                  .WithColumn("viz_type").AsString(100).Nullable()
                  .WithColumn("default_cols").AsInt32().NotNullable().WithDefaultValue(6)
                  .WithColumn("default_rows").AsInt32().NotNullable().WithDefaultValue(4)
                  .WithColumn("display_order").AsInt32().NotNullable().WithDefaultValue(0)
                  .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                  .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime);

            // No delete rule is given, so the database default applies, and under MySQL's default
            // a dashboard that still has chart rows cannot be deleted.
            Create.ForeignKey("FK_dashboard_charts_dashboard")
                  .FromTable("master_dashboard_charts").ForeignColumn("master_dashboard_id")
                  .ToTable("master_dashboards").PrimaryColumn("id");

            // The uniqueness is on the pair, so the same superset_chart_id may appear under
            // several dashboards but only once within a single dashboard.
            Create.Index("uq_master_dashboard_charts_dashboard_chart")
                  .OnTable("master_dashboard_charts")
                  .OnColumn("master_dashboard_id").Ascending()
                  .OnColumn("superset_chart_id").Ascending()
                  .WithOptions()
                  .Unique();

            // ======================================================
            // organisation_dashboard_access
            // Grants an organisation visibility to a master dashboard.
            // Absence of a row = dashboard hidden for that org.
            // One row per (org, dashboard) pair.
            // ======================================================
            Create.Table("organisation_dashboard_access")
                  .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                  .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                  .WithColumn("master_dashboard_id").AsCustom("INT UNSIGNED").NotNullable()
                  .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                  .WithColumn("granted_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime);

            // The organisations table must already exist when this runs, or creating the
            // constraint fails and the migration stops.
            Create.ForeignKey("FK_org_dashboard_access_org")
                  .FromTable("organisation_dashboard_access").ForeignColumn("organisation_id")
                  .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey("FK_org_dashboard_access_dashboard")
                  .FromTable("organisation_dashboard_access").ForeignColumn("master_dashboard_id")
                  .ToTable("master_dashboards").PrimaryColumn("id");

            // A second insert for the same organisation and dashboard fails, so an existing grant
            // can only be turned on or off through its status column.
            Create.Index("uq_organisation_dashboard_access_org_dashboard")
                  .OnTable("organisation_dashboard_access")
                  .OnColumn("organisation_id").Ascending()
                  .OnColumn("master_dashboard_id").Ascending()
                  .WithOptions()
                  .Unique();
        }

        /// <summary>
        /// Tables are dropped children first, because master_dashboards is referenced by both other
        /// tables and cannot be dropped while they still exist; each drop also removes that table's
        /// indexes and foreign keys.
        /// </summary>
        public override void Down()
        {
            Delete.Table("organisation_dashboard_access");
            Delete.Table("master_dashboard_charts");
            Delete.Table("master_dashboards");
        }
    }
}
