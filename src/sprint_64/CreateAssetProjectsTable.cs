/*
 * Creates asset_projects with raw MySQL DDL to link assets to projects within an organisation, and
 * Down drops it. IF NOT EXISTS and IF EXISTS let both directions run again. If a table with that
 * name already exists in a different shape, Up leaves it as it is.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261202100000)]
    public class CreateAssetProjectsTable : Migration
    {
        public override void Up()
        {
            // The unique key allows each asset and project pair only once. Because asset_id leads
            // that key, it also serves lookups by asset, so only project_id and organisation_id
            // get their own indexes. InnoDB accepts each foreign key only if the column's type and
            // signedness match the referenced id. NO ACTION blocks deleting or re-keying an asset,
            // project or organisation while link rows still point to it.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS asset_projects (
                id INT AUTO_INCREMENT PRIMARY KEY,
                asset_id INT UNSIGNED NOT NULL,
                project_id INT NOT NULL,
                organisation_id INT UNSIGNED NOT NULL,
                created_by INT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                status TINYINT NOT NULL DEFAULT 1,
                UNIQUE KEY uq_asset_projects_asset_project (asset_id, project_id),
                INDEX idx_asset_projects_project_id (project_id),
                INDEX idx_asset_projects_org_id (organisation_id),
                CONSTRAINT fk_asset_projects_asset_id
                    FOREIGN KEY (asset_id)
                    REFERENCES assets (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_asset_projects_project_id
                    FOREIGN KEY (project_id)
                    REFERENCES projects (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION,
                CONSTRAINT fk_asset_projects_org_id
                    FOREIGN KEY (organisation_id)
                    REFERENCES organisations (id)
                    ON DELETE NO ACTION
                    ON UPDATE NO ACTION
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS asset_projects;");
        }
    }
}
