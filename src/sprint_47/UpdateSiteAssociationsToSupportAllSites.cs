/*
 * Drops the foreign keys that tie twelve site-association tables to their site table and changes
 * each site column to signed INT NOT NULL. work_permit_site_categories only has its column
 * changed. Afterwards these tables accept site ids with no matching row, including negative ones.
 * Down makes the column unsigned again and adds a foreign key to sites(id) on eleven of these
 * tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

/// <summary>
/// Its version value is lower than those of AddInventorySitesTable and the later sprint_47
/// migrations, so FluentMigrator runs it before them.
/// </summary>
[Migration(2606162250_00)]
public class UpdateSiteAssociationsToSupportAllSites : Migration
{
    /// <summary>
    /// Each foreign key is dropped before its column is modified, because MySQL refuses to change
    /// the type of a column that a foreign key uses.
    /// </summary>
    public override void Up()
    {
        // task_category_locations uses location_id rather than site_id. Making the columns signed
        // lets a value below zero be stored, which an unsigned column cannot hold. All thirteen
        // changes run in this one call, in the order listed, and each table's DROP FOREIGN KEY
        // must come before its MODIFY.
        Execute.Sql(@"
            -- Audit
            ALTER TABLE audit_type_sites
                DROP FOREIGN KEY audit_type_sites_ibfk_2;
            ALTER TABLE audit_type_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Category Configurations
            ALTER TABLE category_configurations_sites
                DROP FOREIGN KEY FK_category_sites_site_id_incident_locations_id;
            ALTER TABLE category_configurations_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Health
            ALTER TABLE health_type_sites
                DROP FOREIGN KEY fk_healthtype_sites_site_id;
            ALTER TABLE health_type_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Incident
            ALTER TABLE incident_management_incident_category_sites
                DROP FOREIGN KEY fk_incident_management_category_sites_site;
            ALTER TABLE incident_management_incident_category_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Investigation
            ALTER TABLE incident_management_investigation_category_sites
                DROP FOREIGN KEY fk_investigation_category_sites_site;
            ALTER TABLE incident_management_investigation_category_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Inspection
            ALTER TABLE inspection_type_sites
                DROP FOREIGN KEY fk_inspection_type_sites_site;
            ALTER TABLE inspection_type_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- MOC
            ALTER TABLE moc_site_categories
                DROP FOREIGN KEY moc_site_categories_ibfk_2;
            ALTER TABLE moc_site_categories
                MODIFY COLUMN site_id INT NOT NULL;

            -- PMC
            ALTER TABLE health_checkup_setup_site_mapping
                DROP FOREIGN KEY fk_hcssm_site_id;
            ALTER TABLE health_checkup_setup_site_mapping
                MODIFY COLUMN site_id INT NOT NULL;

            -- PPE
            ALTER TABLE ppe_item_sites
                DROP FOREIGN KEY fk_ppe_item_sites_site;
            ALTER TABLE ppe_item_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Risk Assessment
            ALTER TABLE risk_assessment_type_sites
                DROP FOREIGN KEY risk_assessment_type_sites_ibfk_2;
            ALTER TABLE risk_assessment_type_sites
                MODIFY COLUMN site_id INT NOT NULL;

            -- Safety Kaizen
            ALTER TABLE safety_kaizen_site_categories
                DROP FOREIGN KEY fk_sks_site_categories_site;
            ALTER TABLE safety_kaizen_site_categories
                MODIFY COLUMN site_id INT NOT NULL;

            -- Task
            ALTER TABLE task_category_locations
                DROP FOREIGN KEY task_category_locations_ibfk_1;
            ALTER TABLE task_category_locations
                MODIFY COLUMN location_id INT NOT NULL;

            -- Work Permit
            ALTER TABLE work_permit_site_categories
                MODIFY COLUMN site_id INT NOT NULL;
        ");
    }

    /// <summary>
    /// Down restores eleven tables. category_configurations_sites and work_permit_site_categories
    /// keep the signed column and get no foreign key.
    /// </summary>
    public override void Down()
    {
        // Each column is made unsigned before its constraint is added, because MySQL requires
        // matching integer types, including signedness, between a foreign key column and the
        // column it references. Down also needs every stored id to be non-negative and present in
        // sites(id). Otherwise the MODIFY or the ADD CONSTRAINT fails partway through the batch.
        Execute.Sql(@"
            -- Audit
            ALTER TABLE audit_type_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE audit_type_sites
                ADD CONSTRAINT audit_type_sites_ibfk_2
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Health
            ALTER TABLE health_type_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE health_type_sites
                ADD CONSTRAINT fk_healthtype_sites_site_id
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Incident
            ALTER TABLE incident_management_incident_category_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE incident_management_incident_category_sites
                ADD CONSTRAINT fk_incident_management_category_sites_site
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Investigation
            ALTER TABLE incident_management_investigation_category_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE incident_management_investigation_category_sites
                ADD CONSTRAINT fk_investigation_category_sites_site
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Inspection
            ALTER TABLE inspection_type_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE inspection_type_sites
                ADD CONSTRAINT fk_inspection_type_sites_site
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- MOC
            ALTER TABLE moc_site_categories
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE moc_site_categories
                ADD CONSTRAINT moc_site_categories_ibfk_2
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- PMC
            ALTER TABLE health_checkup_setup_site_mapping
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE health_checkup_setup_site_mapping
                ADD CONSTRAINT fk_hcssm_site_id
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- PPE
            ALTER TABLE ppe_item_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE ppe_item_sites
                ADD CONSTRAINT fk_ppe_item_sites_site
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Risk Assessment
            ALTER TABLE risk_assessment_type_sites
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE risk_assessment_type_sites
                ADD CONSTRAINT risk_assessment_type_sites_ibfk_2
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Safety Kaizen
            ALTER TABLE safety_kaizen_site_categories
                MODIFY COLUMN site_id INT UNSIGNED NOT NULL;
            ALTER TABLE safety_kaizen_site_categories
                ADD CONSTRAINT fk_sks_site_categories_site
                FOREIGN KEY (site_id) REFERENCES sites(id);

            -- Task
            ALTER TABLE task_category_locations
                MODIFY COLUMN location_id INT UNSIGNED NOT NULL;
            ALTER TABLE task_category_locations
                ADD CONSTRAINT task_category_locations_ibfk_1
                FOREIGN KEY (location_id) REFERENCES sites(id);
        ");
    }
}
