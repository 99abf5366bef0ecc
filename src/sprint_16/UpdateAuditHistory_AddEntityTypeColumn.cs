/*
 * Renames audit_history.audit_id to entity_id with the same INT(11) UNSIGNED NOT NULL type, and
 * adds a NOT NULL ENUM entity_type right after it. Existing rows take 'Audit', the first listed
 * value. Down drops entity_type and then restores the old name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250619231500)]
    public class UpdateAuditHistory_AddEntityTypeColumn : Migration
    {
        public override void Up()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // CHANGE COLUMN renames and redefines a column in one statement, so the full type must
            // be restated. Here it is unchanged, and only the name differs.
            Execute.Sql("ALTER TABLE audit_history CHANGE COLUMN audit_id entity_id INT(11) UNSIGNED NOT NULL;");
            Execute.Sql("ALTER TABLE audit_history ADD COLUMN entity_type ENUM('Audit', 'AuditType') NOT NULL AFTER entity_id;");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // entity_type is removed before the rename. The later CHANGE COLUMN then restores
            // audit_id with its original definition.
            Execute.Sql("ALTER TABLE audit_history DROP COLUMN entity_type;");
            Execute.Sql("ALTER TABLE audit_history CHANGE COLUMN entity_id audit_id INT(11) UNSIGNED NOT NULL;");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
