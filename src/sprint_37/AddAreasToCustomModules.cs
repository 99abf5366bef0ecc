/*
 * Adds areas to the schema: an areas table scoped by organisation, an area_sites link table tying
 * areas to rows in incident_locations, and a nullable area_id reference on incidents, inspections
 * and incident_management_incidents. Up builds the tables first, because the link table's foreign
 * key and the three added columns all point at areas.id. The three column additions share
 * AddAreaColumnWithFk, and Down mirrors them with RemoveAreaColumnWithFk, undoing each step in
 * reverse order. Up and Down share the name constants, so both sides create and drop the same
 * index and constraint names.
 */
using FluentMigrator;
using System.Data;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    [Migration(260220121213)]
    public class AddAreasToCustomModules : Migration
    {
        private const string AreasTable = "areas";
        private const string AreaSitesTable = "area_sites";
        private const string IncidentsTable = "incidents";
        private const string InspectionsTable = "inspections";
        private const string ImIncidentsTable = "incident_management_incidents";

        private const string AreasStatusIdx = "idx_areas_status";
        private const string AreasOrgIdx = "idx_areas_org_id";
        private const string AreasOrgStatusIdx = "idx_areas_org_status";
        private const string AreaSitesAreaIdx = "idx_area_sites_area_id";
        private const string AreaSitesSiteIdx = "idx_area_sites_site_id";
        private const string AreaSitesAreaStatusIdx = "idx_area_sites_area_status";

        private const string FkAreaSitesArea = "fk_area_sites_area";
        private const string FkAreaSitesSite = "fk_area_sites_site";
        private const string FkIncidentsArea = "fk_incidents_area";
        private const string FkInspectionsArea = "fk_inspections_area";
        private const string FkImIncidentsArea = "fk_incident_management_incidents_area";

        /// <summary>
        /// The id columns and every area_id column use this type, so that each area_id column has
        /// the same type as areas.id, which it references.
        /// </summary>
        private const string IntUnsigned = "INT UNSIGNED";
        private const string Status = "status";
        private const string AreaId = "area_id";
        private const int VarcharLimit = 50;

        public override void Up()
        {
            CreateAreasTable();
            CreateAreaSitesTable();
            AddAreaToIncidents();
            AddAreaToInspections();
            AddAreaToIncidentManagement();
        }

        private void CreateAreasTable()
        {
            // organisation_id is required, so every area belongs to one organisation, and status
            // defaults to 1 when an insert leaves it out.
            Create.Table(AreasTable)
                .WithColumn("id").AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn("area_name").AsString(VarcharLimit).NotNullable()
                .WithColumn("location").AsCustom("TEXT").Nullable()
                .WithColumn("organisation_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn("modified_by").AsCustom(IntUnsigned).Nullable()
                .WithColumn(Status).AsByte().NotNullable().WithDefaultValue(1);

            Create.Index(AreasStatusIdx).OnTable(AreasTable).OnColumn(Status).Ascending();
            Create.Index(AreasOrgIdx).OnTable(AreasTable).OnColumn("organisation_id").Ascending();
            // Composite index on organisation_id followed by status, for lookups that filter on
            // both.
            Create.Index(AreasOrgStatusIdx).OnTable(AreasTable).OnColumn("organisation_id").Ascending().OnColumn(Status).Ascending();
        }

        private void CreateAreaSitesTable()
        {
            Create.Table(AreaSitesTable)
                .WithColumn("id").AsCustom(IntUnsigned).PrimaryKey().Identity()
                .WithColumn(AreaId).AsCustom(IntUnsigned).NotNullable()
                .WithColumn("site_id").AsCustom(IntUnsigned).NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn(Status).AsByte().NotNullable().WithDefaultValue(1);

            Create.Index(AreaSitesAreaIdx).OnTable(AreaSitesTable).OnColumn(AreaId).Ascending();
            Create.Index(AreaSitesSiteIdx).OnTable(AreaSitesTable).OnColumn("site_id").Ascending();
            Create.Index(AreaSitesAreaStatusIdx).OnTable(AreaSitesTable).OnColumn(AreaId).Ascending().OnColumn(Status).Ascending();

            // Each area_sites.area_id must match an existing areas.id. No OnDelete rule is given
            // here, unlike the area_id columns added to the other three tables.
            Create.ForeignKey(FkAreaSitesArea)
                .FromTable(AreaSitesTable).ForeignColumn(AreaId)
                .ToTable(AreasTable).PrimaryColumn("id");

            // site_id points at incident_locations.id, a table this migration doesn't create, so
            // that table must already exist when Up runs.
            Create.ForeignKey(FkAreaSitesSite)
                .FromTable(AreaSitesTable).ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");
        }

        private void AddAreaToIncidents()
        {
            AddAreaColumnWithFk(IncidentsTable, "idx_incidents_area_id", FkIncidentsArea);
        }

        private void AddAreaToInspections()
        {
            AddAreaColumnWithFk(InspectionsTable, "idx_inspections_area_id", FkInspectionsArea);
        }

        private void AddAreaToIncidentManagement()
        {
            AddAreaColumnWithFk(ImIncidentsTable, "idx_incident_management_incidents_area_id", FkImIncidentsArea);
        }

        /// <summary>
        /// area_id is added as nullable, so existing rows stay valid with no area. The nullability
        /// is also what lets OnDelete SetNull clear area_id when its area is deleted, while
        /// OnUpdate Cascade carries a changed areas.id into these rows. The index serves lookups by
        /// area.
        /// </summary>
        private void AddAreaColumnWithFk(string table, string index, string fkName)
        {
            Alter.Table(table).AddColumn(AreaId).AsCustom(IntUnsigned).Nullable();
            Create.Index(index).OnTable(table).OnColumn(AreaId).Ascending();
            Create.ForeignKey(fkName).FromTable(table).ForeignColumn(AreaId)
                .ToTable(AreasTable).PrimaryColumn("id")
                .OnDelete(Rule.SetNull).OnUpdate(Rule.Cascade);
        }

        /// <summary>
        /// Reverses AddAreaColumnWithFk in the opposite order: the constraint goes first, then the
        /// index, then the column it uses.
        /// </summary>
        private void RemoveAreaColumnWithFk(string table, string index, string fkName)
        {
            Delete.ForeignKey(fkName).OnTable(table);
            Delete.Index(index).OnTable(table);
            Delete.Column(AreaId).FromTable(table);
        }

        public override void Down()
        {
            // Each area_id reference is removed before any table is dropped. area_sites is dropped
            // before areas, because its foreign key points at areas, and the drop of areas could
            // be refused while that reference remains.
            RemoveAreaColumnWithFk(ImIncidentsTable, "idx_incident_management_incidents_area_id", FkImIncidentsArea);
            RemoveAreaColumnWithFk(InspectionsTable, "idx_inspections_area_id", FkInspectionsArea);
            RemoveAreaColumnWithFk(IncidentsTable, "idx_incidents_area_id", FkIncidentsArea);
            Delete.Table(AreaSitesTable);
            Delete.Table(AreasTable);
        }
    }
}
