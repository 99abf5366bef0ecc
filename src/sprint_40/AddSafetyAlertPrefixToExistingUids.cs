/*
 * Prefixes each non-empty safety alert uid with 'SA/', so 'A-12' becomes 'SA/A-12', and skips uids
 * that already start with it, so a rerun changes nothing. Down keeps everything from the fourth
 * character on, turning 'SA/A-12' back into 'A-12'.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260421133000)]
    public class AddSafetyAlertPrefixToExistingUids : Migration
    {
        public override void Up()
        {
            // MySQL's safe-update mode rejects UPDATEs whose WHERE clause uses no key column, so
            // it is switched off around each UPDATE and back on afterwards.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql(@"
            UPDATE safety_alerts
            SET uid = CONCAT('SA/', uid)
            WHERE uid IS NOT NULL
              AND uid != ''
              AND uid NOT LIKE 'SA/%';
        ");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql(@"
            UPDATE safety_alerts
            SET uid = SUBSTRING(uid, 4)
            WHERE uid LIKE 'SA/%';
        ");
            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
