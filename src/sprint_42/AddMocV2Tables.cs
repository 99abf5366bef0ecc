/*
 * Creates the moc_v2 table and the moc_v2_checks table that hangs off it. Foreign keys link moc_v2
 * to organisations, incident_locations and users, and link checks to organisations and moc_v2.
 * Down reverses this by dropping each foreign key and then its index, starting with the checks
 * table, before dropping the tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260514104120)]
public class AddMocV2Tables : Migration
{
    /// <summary>
    /// moc_v2 is created first because the checks table's moc_id key references it. moc_id is INT
    /// UNSIGNED to match moc_v2.id, since MySQL needs matching types for a foreign key. Both tables
    /// default status to 1 and both timestamps to CURRENT_TIMESTAMP. modified_on has no ON UPDATE
    /// clause, so it keeps its insert time unless it is written explicitly. ON DELETE NO ACTION
    /// makes InnoDB refuse to delete a referenced organisation, location, user or moc_v2 row.
    /// </summary>
    public override void Up()
    {
        // ==========================
        // moc_v2 (main table)
        // ==========================
        Execute.Sql(@"
            CREATE TABLE moc_v2 (
              id                   INT UNSIGNED     NOT NULL AUTO_INCREMENT,
              organisation_id      INT UNSIGNED     NOT NULL,
              site_id              INT UNSIGNED     NOT NULL,
              moc_uid              VARCHAR(255)     NOT NULL,
              category_id          INT UNSIGNED     NOT NULL,
              description          TEXT             NULL,
              category_of_change   VARCHAR(100)     NULL,
              moc_state            VARCHAR(500)     NOT NULL,
              moc_state_type_id    INT UNSIGNED     NOT NULL,
              initiated_by         INT UNSIGNED     NOT NULL,
              moc_start_date       DATETIME         NULL,
              moc_end_date         DATETIME         NULL,
              created_on           DATETIME         NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on          DATETIME         NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by           INT              NOT NULL,
              modified_by          INT              NOT NULL,
              status               TINYINT          NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_moc_v2_org_id_idx        (organisation_id),
              INDEX FK_moc_v2_site_id_idx       (site_id),
              INDEX FK_moc_v2_initiated_by_idx  (initiated_by),
              CONSTRAINT FK_moc_v2_org_id
                FOREIGN KEY (organisation_id) REFERENCES organisations (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION,
              CONSTRAINT FK_moc_v2_site_id
                FOREIGN KEY (site_id) REFERENCES incident_locations (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION,
              CONSTRAINT FK_moc_v2_initiated_by
                FOREIGN KEY (initiated_by) REFERENCES users (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION
            );
        ");

        // ==========================
        // moc_v2_checks table
        // ==========================
        Execute.Sql(@"
            CREATE TABLE moc_v2_checks (
              id               INT           NOT NULL AUTO_INCREMENT,
              organisation_id  INT UNSIGNED  NOT NULL,
              moc_id           INT UNSIGNED  NOT NULL,
              checks           LONGTEXT      NULL,
              transition_history LONGTEXT NULL,
              created_on       DATETIME      NOT NULL DEFAULT CURRENT_TIMESTAMP,
              modified_on      DATETIME      NOT NULL DEFAULT CURRENT_TIMESTAMP,
              created_by       INT           NOT NULL,
              modified_by      INT           NOT NULL,
              status           TINYINT       NOT NULL DEFAULT '1',
              PRIMARY KEY (id),
              INDEX FK_moc_v2_checks_org_id_idx   (organisation_id),
              INDEX FK_moc_v2_checks_moc_id_idx   (moc_id),
              CONSTRAINT FK_moc_v2_checks_org_id
                FOREIGN KEY (organisation_id) REFERENCES organisations (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION,
              CONSTRAINT FK_moc_v2_checks_moc_id
                FOREIGN KEY (moc_id) REFERENCES moc_v2 (id)
                ON DELETE NO ACTION ON UPDATE NO ACTION
            );
        ");
    }

    public override void Down()
    {
        // Each foreign key is dropped before its index, because MySQL will not drop an index that
        // a foreign key still uses.
        Execute.Sql(
            @"ALTER TABLE moc_v2_checks
                DROP FOREIGN KEY FK_moc_v2_checks_org_id;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2_checks
                DROP INDEX FK_moc_v2_checks_org_id_idx;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2_checks
                DROP FOREIGN KEY FK_moc_v2_checks_moc_id;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2_checks
                DROP INDEX FK_moc_v2_checks_moc_id_idx;"
        );

        // By this point the checks table's key to moc_v2 is already gone. Now moc_v2's own keys to
        // organisations, incident_locations and users are removed in the same key-then-index
        // order.
        Execute.Sql(
            @"ALTER TABLE moc_v2
                DROP FOREIGN KEY FK_moc_v2_org_id;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2
                DROP INDEX FK_moc_v2_org_id_idx;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2
                DROP FOREIGN KEY FK_moc_v2_site_id;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2
                DROP INDEX FK_moc_v2_site_id_idx;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2
                DROP FOREIGN KEY FK_moc_v2_initiated_by;"
        );
        Execute.Sql(
            @"ALTER TABLE moc_v2
                DROP INDEX FK_moc_v2_initiated_by_idx;"
        );

        // moc_v2_checks is dropped before moc_v2, so no table is left pointing at a dropped
        // parent. IF EXISTS lets each statement succeed when the table is already gone.
        Execute.Sql("DROP TABLE IF EXISTS moc_v2_checks;");
        // IF EXISTS makes this a no-op when the table does not exist.
        Execute.Sql("DROP TABLE IF EXISTS moc_v2_assignees;");
        Execute.Sql("DROP TABLE IF EXISTS moc_v2;");
    }
}
