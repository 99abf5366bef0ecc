/*
 * Seeds a 'Draft' audit status, with past tense 'Drafted', at position 0 for each organisation
 * whose status is 1. Organisations with any other status get none.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250810113500, TransactionBehavior.Default)]
    public class InsertAuditDraftStatusForAllOrgs : Migration
    {
        public override void Up()
        {
            // One row is inserted per matching organisation, so three active organisations give
            // three rows, all with created_by 1.
            Execute.Sql(@"
                INSERT INTO audit_statuses (organisation_id, name, past_tense_name, position, status, created_by)
                SELECT 
                    o.id AS organisation_id,
                    'Draft' AS name,
                    'Drafted' AS past_tense_name,
                    0 AS position,
                    1 AS status,
                    1 AS created_by
                FROM organisations o
                WHERE o.status = 1;
            ");
        }

        public override void Down()
        {
            // Matches on the name pair alone, so it removes every such row in any organisation.
            Execute.Sql(@"
                DELETE FROM audit_statuses
                WHERE name = 'Draft' 
                  AND past_tense_name = 'Drafted';
            ");
        }
    }
}
