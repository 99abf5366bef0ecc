/*
 * Creates the per-organisation suggestions table holding a submitter's name, phone number,
 * optional department and site, and the suggestion text; Down drops it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_49
{
    [Migration(260709180000)]
    public class CreateSuggestionsTable : Migration
    {
        public override void Up()
        {
            // IF NOT EXISTS leaves an existing table as it is, without checking its columns
            // against this definition. status defaults to 1, and modified_on has no ON UPDATE
            // clause, so it keeps its insert time unless it is set explicitly.
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS suggestions (
                id INT NOT NULL AUTO_INCREMENT,
                organisation_id INT NOT NULL,
                name VARCHAR(150) NOT NULL,
                phone_number VARCHAR(50) NOT NULL,
                department VARCHAR(150) NULL,
                site VARCHAR(150) NULL,
                suggestion TEXT NOT NULL,
                created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                status TINYINT NOT NULL DEFAULT '1',
                PRIMARY KEY (id),
                INDEX idx_suggestions_organisation_id (organisation_id),
                INDEX idx_suggestions_status (status)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            // IF EXISTS lets Down run when the table is already gone.
            Execute.Sql("DROP TABLE IF EXISTS suggestions;");
        }
    }
}
