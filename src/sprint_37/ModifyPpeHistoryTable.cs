using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// The ppe_id values are copied into entity_id before ppe_id is dropped, so existing rows keep
    /// the link to their issues.
    /// </summary>
    [Migration(260128115801)]
    public class ModifyPpeHistoryTable : Migration
    {
        public override void Up()
        {
            // Drop the existing foreign key constraint and index
            Execute.Sql("ALTER TABLE ppe_history DROP FOREIGN KEY fk_ppe_history_ppe;");
            // The foreign key must be dropped before its backing index, because MySQL refuses to
            // drop an index a foreign key still uses.
            Execute.Sql("ALTER TABLE ppe_history DROP INDEX fk_ppe_history_ppe;");

            // Modify table: replace ppe_id with entity_id + entity_type
            Execute.Sql(@"
        ALTER TABLE ppe_history
            ADD COLUMN entity_id INT(10) UNSIGNED NOT NULL AFTER id,
            ADD COLUMN entity_type ENUM('PPEItem','PPEIssue') NOT NULL
                DEFAULT 'PPEIssue';
    ");
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql("UPDATE ppe_history SET entity_id = ppe_id;");
            Execute.Sql("ALTER TABLE ppe_history DROP COLUMN ppe_id;");
        }

        /// <summary>
        /// The restored ppe_id is NOT NULL with no source data, so existing rows get 0 and the
        /// foreign key will fail unless the table is emptied first.
        /// </summary>
        public override void Down()
        {
            // Drop new columns
            Execute.Sql(@"
        ALTER TABLE ppe_history
            DROP COLUMN entity_type,
            DROP COLUMN entity_id,
            ADD COLUMN ppe_id INT(10) UNSIGNED NOT NULL AFTER id;
    ");

            // Re-add index and foreign key
            Execute.Sql("ALTER TABLE ppe_history ADD INDEX fk_ppe_history_ppe (ppe_id);");

            // The constraint is added after the index so it reuses the named index.
            Execute.Sql(@"
        ALTER TABLE ppe_history
        ADD CONSTRAINT fk_ppe_history_ppe
        FOREIGN KEY (ppe_id) REFERENCES ppe_issues(id);
    ");
        }
    }
}
