/*
 * Changes the past-tense label of MOC statuses from "Clarified" to "Clarification" for active
 * organisations only. Down changes it back the same way. Matching ignores case and surrounding
 * spaces, so " CLARIFIED " is also replaced. Each changed row gets modified_on set to the current
 * time.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250824151115)]
    public class SetMocStatusPastTenseToClarification : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                UPDATE moc_organisation_statuses AS mos
                JOIN organisations AS o ON o.id = mos.organisation_id AND o.status = 1
                SET mos.past_tense_name = 'Clarification',
                    mos.modified_on = NOW()
                WHERE LOWER(TRIM(mos.past_tense_name)) = 'clarified';

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        public override void Down()
        {
            // Down reverses the rename with the same active-organisation filter. It also matches
            // the label with trimming and case-insensitively, turning any "clarification" variant
            // into "Clarified".
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                UPDATE moc_organisation_statuses AS mos
                JOIN organisations AS o ON o.id = mos.organisation_id AND o.status = 1
                SET mos.past_tense_name = 'Clarified',
                    mos.modified_on = NOW()
                WHERE LOWER(TRIM(mos.past_tense_name)) = 'clarification';

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }
}
