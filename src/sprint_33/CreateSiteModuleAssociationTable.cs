/*
 * Creates, with raw MySQL statements, a site-to-module association table keyed by organisation,
 * site and module, and drops it on rollback.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_33;

[Migration(251211091012, TransactionBehavior.Default)]
public class CreateSiteModuleAssociationTable : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
                CREATE TABLE site_module_association
                (
                    id               INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    organisation_id  INT NOT NULL,
                    site_id          INT NOT NULL,
                    module_id        INT NOT NULL,
                    module_type_id   INT NULL,
                    status           SMALLINT NOT NULL DEFAULT 1,
                    created_on       DATETIME NULL,
                    updated_on       DATETIME NULL
                );
            ");

        // The index is non-unique, so duplicate organisation/site/module rows are accepted; its
        // column order also serves lookups by organisation alone or by organisation and site.
        Execute.Sql(@"
                CREATE INDEX idx_site_module_assoc
                ON site_module_association (organisation_id, site_id, module_id);
            ");
    }

    public override void Down()
    {
        // Dropping the table also removes the index made in Up.
        Execute.Sql(@"
                DROP TABLE site_module_association;
            ");
    }
}
