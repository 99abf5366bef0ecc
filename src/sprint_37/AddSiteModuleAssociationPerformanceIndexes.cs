/*
 * Adds thirteen composite indexes, mostly pairing a type or category id with a site id, on tables
 * that associate module records with sites. Up and Down send every index through two guarded
 * helpers. Each helper checks the table and the index first, and skips rather than fails when the
 * table is absent or the index is already in the wanted state. This lets either direction run
 * again without error.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37;

/// <summary>
/// Adds missing indexes on site-association tables.
/// </summary>
[Migration(260313110000)]
public class AddSiteModuleAssociationPerformanceIndexes : Migration
{
    /// <summary>
    /// Column order matters: MySQL can use an index only from its leading columns, so
    /// idx_itl_type_site serves lookups by incident_type_id alone or with incident_location_id, but
    /// not by incident_location_id alone.
    /// </summary>
    public override void Up()
    {
        CreateIndexIfMissing(
            "site_module_association",
            "idx_sma_module_moduletype_site",
            "module_id, module_type_id, site_id");

        CreateIndexIfMissing(
            "site_module_association",
            "idx_sma_org_site_module_moduletype_status",
            "organisation_id, site_id, module_id, module_type_id, status");

        CreateIndexIfMissing(
            "incident_type_locations",
            "idx_itl_type_site",
            "incident_type_id, incident_location_id");

        CreateIndexIfMissing(
            "task_category_locations",
            "idx_tcl_category_site",
            "task_category_id, location_id");

        CreateIndexIfMissing(
            "incident_management_incident_category_sites",
            "idx_imics_category_site",
            "category_id, site_id");

        CreateIndexIfMissing(
            "incident_management_investigation_category_sites",
            "idx_imvcs_category_site",
            "category_id, site_id");

        CreateIndexIfMissing(
            "inspection_type_sites",
            "idx_its_type_site",
            "inspection_type_id, site_id");

        CreateIndexIfMissing(
            "audit_type_sites",
            "idx_ats_type_site",
            "audit_type_id, site_id");

        CreateIndexIfMissing(
            "moc_site_categories",
            "idx_msc_category_site",
            "category_id, site_id");

        CreateIndexIfMissing(
            "work_permit_site_categories",
            "idx_wpsc_category_site",
            "category_id, site_id");

        CreateIndexIfMissing(
            "risk_assessment_type_sites",
            "idx_rats_type_site",
            "risk_assessment_type_id, site_id");

        CreateIndexIfMissing(
            "health_type_sites",
            "idx_hts_type_site",
            "health_type_id, site_id");

        CreateIndexIfMissing(
            "safety_kaizen_site_categories",
            "idx_sksc_category_site",
            "category_id, site_id");
    }

    /// <summary>
    /// Drops the same thirteen indexes by name; any index with one of these names is removed,
    /// whether or not this migration created it.
    /// </summary>
    public override void Down()
    {
        DropIndexIfExists("site_module_association", "idx_sma_module_moduletype_site");
        DropIndexIfExists("site_module_association", "idx_sma_org_site_module_moduletype_status");
        DropIndexIfExists("incident_type_locations", "idx_itl_type_site");
        DropIndexIfExists("task_category_locations", "idx_tcl_category_site");
        DropIndexIfExists("incident_management_incident_category_sites", "idx_imics_category_site");
        DropIndexIfExists("incident_management_investigation_category_sites", "idx_imvcs_category_site");
        DropIndexIfExists("inspection_type_sites", "idx_its_type_site");
        DropIndexIfExists("audit_type_sites", "idx_ats_type_site");
        DropIndexIfExists("moc_site_categories", "idx_msc_category_site");
        DropIndexIfExists("work_permit_site_categories", "idx_wpsc_category_site");
        DropIndexIfExists("risk_assessment_type_sites", "idx_rats_type_site");
        DropIndexIfExists("health_type_sites", "idx_hts_type_site");
        DropIndexIfExists("safety_kaizen_site_categories", "idx_sksc_category_site");
    }

    /// <summary>
    /// columns is a comma-separated column list placed verbatim inside the parentheses, and the
    /// table and index names go into the SQL as given, so each must be a valid unquoted identifier.
    /// </summary>
    private void CreateIndexIfMissing(string tableName, string indexName, string columns)
    {
        // An absent table makes the condition false, so nothing is created for it instead of the
        // CREATE failing.
        if (Schema.Table(tableName).Exists() && !Schema.Table(tableName).Index(indexName).Exists())
        {
            Execute.Sql($"CREATE INDEX {indexName} ON {tableName} ({columns});");
        }
    }

    private void DropIndexIfExists(string tableName, string indexName)
    {
        // Both checks must pass, so a missing table or an index that is already dropped leaves
        // nothing to do.
        if (Schema.Table(tableName).Exists() && Schema.Table(tableName).Index(indexName).Exists())
        {
            Execute.Sql($"DROP INDEX {indexName} ON {tableName};");
        }
    }
}
