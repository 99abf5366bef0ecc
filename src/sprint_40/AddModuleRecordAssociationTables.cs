/*
 * Adds a two-level scheme for linking records across modules: org_module_association_configs
 * declares, per organisation, which source module may link to which target module, optionally
 * narrowed to a section and check, and module_record_associations stores the actual
 * record-to-record links, each pointing at one config row. The config table is created first
 * because the link table's foreign key references it. Down drops the foreign keys and then removes
 * the link table before the config table. Both tables reference acm_modules and organisations,
 * which must already exist.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

/// <summary>
/// This is the highest version among these migrations, so FluentMigrator applies it after all the
/// others here.
/// </summary>
[Migration(260415150500)]
public class AddModuleRecordAssociationTables : Migration
{
    public override void Up()
    {
        // MySQL unique indexes treat NULLs as distinct, so two configs that match on organisation
        // and both modules but leave section_id or check_id NULL do not collide on
        // uq_org_module_assoc.
        Execute.Sql(@"
        CREATE TABLE org_module_association_configs (
          id INT UNSIGNED NOT NULL AUTO_INCREMENT,
          organisation_id INT UNSIGNED NOT NULL,
          source_module_id INT NOT NULL,
          target_module_id INT NOT NULL,
          label VARCHAR(100) NULL,
          section_id INT UNSIGNED NULL,
          check_id VARCHAR(100) NULL,
          status TINYINT NOT NULL DEFAULT '1',
          is_primary_association TINYINT NULL,
          created_by INT NOT NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_by INT NOT NULL,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          PRIMARY KEY (id),
          UNIQUE INDEX uq_org_module_assoc (organisation_id, source_module_id, target_module_id, section_id, check_id),
          INDEX idx_omac_org_source (organisation_id, source_module_id),
          INDEX idx_omac_org_target (organisation_id, target_module_id),
          CONSTRAINT FK_omac_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id),
          CONSTRAINT FK_omac_source_module_id
            FOREIGN KEY (source_module_id)
            REFERENCES acm_modules (id),
          CONSTRAINT FK_omac_target_module_id
            FOREIGN KEY (target_module_id)
            REFERENCES acm_modules (id));
         "        );

        // uq_module_record_link allows one link per source record and target record under a given
        // config; the same pair can still appear under a different config. idx_mra_source and
        // idx_mra_target let lookups start from either end of a link within one organisation.
        Execute.Sql(@"
        CREATE TABLE module_record_associations (
          id INT UNSIGNED NOT NULL AUTO_INCREMENT,
          organisation_id INT UNSIGNED NOT NULL,
          association_config_id INT UNSIGNED NOT NULL,
          source_module_id INT NOT NULL,
          source_record_id INT NOT NULL,
          target_module_id INT NOT NULL,
          target_record_id INT NOT NULL,
          section_id INT UNSIGNED NULL,
          check_id VARCHAR(100) NULL,
          status TINYINT NOT NULL DEFAULT '1',
          created_by INT NOT NULL,
          created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          modified_by INT NOT NULL,
          modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
          PRIMARY KEY (id),
          UNIQUE INDEX uq_module_record_link (association_config_id, source_module_id, source_record_id, target_module_id, target_record_id),
          INDEX idx_mra_source (organisation_id, source_module_id, source_record_id),
          INDEX idx_mra_target (organisation_id, target_module_id, target_record_id),
          INDEX idx_mra_config (association_config_id),
          CONSTRAINT FK_mra_org_id
            FOREIGN KEY (organisation_id)
            REFERENCES organisations (id)
            ON DELETE NO ACTION
            ON UPDATE NO ACTION,
          CONSTRAINT FK_mra_association_config_id
            FOREIGN KEY (association_config_id)
            REFERENCES org_module_association_configs (id),
          CONSTRAINT FK_mra_source_module_id
            FOREIGN KEY (source_module_id)
            REFERENCES acm_modules (id),
          CONSTRAINT FK_mra_target_module_id
            FOREIGN KEY (target_module_id)
            REFERENCES acm_modules (id));
    "        );
    }

    /// <summary>
    /// These ALTER statements have no IF EXISTS guard, so Down fails if either table or any of the
    /// seven keys is already gone; the link table is then dropped before the config table that its
    /// key points at.
    /// </summary>
    public override void Down()
    {
        Execute.Sql(@"ALTER TABLE module_record_associations 
        DROP FOREIGN KEY FK_mra_org_id;"        );
        Execute.Sql(@"ALTER TABLE module_record_associations 
        DROP FOREIGN KEY FK_mra_association_config_id;"        );
        Execute.Sql(@"ALTER TABLE module_record_associations 
        DROP FOREIGN KEY FK_mra_source_module_id;"        );
        Execute.Sql(@"ALTER TABLE module_record_associations 
        DROP FOREIGN KEY FK_mra_target_module_id;"        );
        Execute.Sql(@"ALTER TABLE org_module_association_configs 
        DROP FOREIGN KEY FK_omac_org_id;"        );
        Execute.Sql(@"ALTER TABLE org_module_association_configs 
        DROP FOREIGN KEY FK_omac_source_module_id;"        );
        Execute.Sql(@"ALTER TABLE org_module_association_configs 
        DROP FOREIGN KEY FK_omac_target_module_id;"        );
        Execute.Sql(@"DROP TABLE IF EXISTS module_record_associations;"        );
        Execute.Sql(@"DROP TABLE IF EXISTS org_module_association_configs;"        );
    }
}
