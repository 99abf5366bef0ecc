/*
 * Adds two composite indexes on checklist_reponses: one for filtering by incident and checklist,
 * one for filtering by checklist and answer. Down drops both.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_38
{
    [Migration(260408120000)]
    public class AddChecklistResponsesFilterIndex : Migration
    {
        public override void Up()
        {
            // answer(100) indexes only the first 100 characters, so longer answers that share that
            // prefix are told apart by reading the rows themselves.
            Execute.Sql(@"
            CREATE INDEX idx_checklist_responses_incident_checklist
                ON checklist_reponses (incident_id, checklist_id);

            CREATE INDEX idx_checklist_responses_checklist_answer
                ON checklist_reponses (checklist_id, answer(100));
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            DROP INDEX idx_checklist_responses_incident_checklist ON checklist_reponses;
            DROP INDEX idx_checklist_responses_checklist_answer ON checklist_reponses;
        ");
        }
    }
}
