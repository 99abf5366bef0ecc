/*
 * Removes investigation assignment data: Up drops the investigation_assignees table, four columns
 * of investigations, and the initiated_by foreign key and its index. Down rebuilds the same
 * structures but cannot bring back their data, so the restored columns return as NULL or 0 and the
 * assignees table returns empty.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40;

[Migration(260414165500)]
public class RemoveTableAndColumnsFromInvestigations : Migration
{
    public override void Up()
    {
        // The three foreign keys are dropped one by one before the table; unlike DROP TABLE IF
        // EXISTS, each of these ALTER statements fails if its key is already gone.
        Execute.Sql("ALTER TABLE investigation_assignees DROP FOREIGN KEY FK_investigation_assignees_org_id;");
        Execute.Sql("ALTER TABLE investigation_assignees DROP FOREIGN KEY FK_investigation_assignees_investigation_id;");
        Execute.Sql("ALTER TABLE investigation_assignees DROP FOREIGN KEY FK_investigation_assignees_assigned_to;");
        Execute.Sql("DROP TABLE IF EXISTS investigation_assignees;");

        // The foreign key must go before its index, because MySQL will not drop an index that a
        // foreign key still needs. Dropping the four columns after it discards their stored
        // values.
        Execute.Sql("ALTER TABLE investigations DROP FOREIGN KEY FK_investigations_initiated_by;");
        Execute.Sql("ALTER TABLE investigations DROP INDEX FK_investigations_initiated_by_idx;");
        Execute.Sql("ALTER TABLE investigations DROP COLUMN investigation_start_date;");
        Execute.Sql("ALTER TABLE investigations DROP COLUMN investigation_end_date;");
        Execute.Sql("ALTER TABLE investigations DROP COLUMN description;");
        Execute.Sql("ALTER TABLE investigations DROP COLUMN initiated_by;");
    }

    public override void Down()
    {
        Execute.Sql("ALTER TABLE investigations ADD COLUMN description TEXT NULL;");
        // Restored as NOT NULL with a default of 0, so every existing row gets 0. The foreign key
        // below is added with foreign key checks off, so those rows do not stop it being created.
        Execute.Sql("ALTER TABLE investigations ADD COLUMN initiated_by INT UNSIGNED NOT NULL DEFAULT 0;");
        Execute.Sql("ALTER TABLE investigations ADD COLUMN investigation_start_date DATETIME NULL;");
        Execute.Sql("ALTER TABLE investigations ADD COLUMN investigation_end_date DATETIME NULL;");
        Execute.Sql("SET FOREIGN_KEY_CHECKS = 0;");
        Execute.Sql(@"
            ALTER TABLE investigations 
            ADD INDEX FK_investigations_initiated_by_idx (initiated_by),
            ADD CONSTRAINT FK_investigations_initiated_by 
                FOREIGN KEY (initiated_by) REFERENCES users (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION;");
        // Checks are switched back on right after the single statement that needs them off.
        Execute.Sql("SET FOREIGN_KEY_CHECKS = 1;");
        // The table is recreated last, after investigations has its columns back; its foreign keys
        // need organisations, investigations and users to exist, and the new table starts empty.
        Execute.Sql(@"
            CREATE TABLE investigation_assignees (
              id INT UNSIGNED NOT NULL AUTO_INCREMENT,
              organisation_id INT UNSIGNED NOT NULL,
              investigation_id INT UNSIGNED NOT NULL,
              assigned_to INT UNSIGNED NOT NULL,
              created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by INT NOT NULL,
              modified_by INT NOT NULL,
              status TINYINT NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_investigation_assignees_org_id_idx (organisation_id),
              INDEX FK_investigation_assignees_investigation_id_idx (investigation_id),
              INDEX FK_investigation_assignees_assigned_to_idx (assigned_to),
              CONSTRAINT FK_investigation_assignees_org_id
                FOREIGN KEY (organisation_id) REFERENCES organisations (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION,
              CONSTRAINT FK_investigation_assignees_investigation_id
                FOREIGN KEY (investigation_id) REFERENCES investigations (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION,
              CONSTRAINT FK_investigation_assignees_assigned_to
                FOREIGN KEY (assigned_to) REFERENCES users (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION);");
    }
}
