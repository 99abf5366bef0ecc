/*
 * Creates the library_v2_documents table, which holds attachment rows that point to a library
 * record through library_id. Indexes on library_id and status speed up lookups by either column,
 * and status defaults to 1. library_id has an index but no foreign key, so the database does not
 * check it against any table. Because of IF NOT EXISTS, an existing table is left as it is. Down
 * drops the table and all its rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260811120000)]
    public class AddLibraryV2DocumentsTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            CREATE TABLE IF NOT EXISTS library_v2_documents (
                id INT NOT NULL AUTO_INCREMENT,
                library_id INT UNSIGNED NOT NULL,
                attachment_type VARCHAR(25) NULL,
                path VARCHAR(500) NULL,
                created_on DATETIME NOT NULL,
                created_by INT NULL,
                modified_on DATETIME NULL,
                modified_by INT NULL,
                status TINYINT NOT NULL DEFAULT 1,

                PRIMARY KEY (id),
                INDEX idx_library_v2_documents_library_id (library_id),
                INDEX idx_library_v2_documents_status (status)
            ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
        ");
        }

        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS library_v2_documents;");
        }
    }
}
