/*
 * Adds one index on risk_assessments over organisation, type, revision number and modified time,
 * in that order, and Down drops it by name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37;

[Migration(260311123423)]
public class AddIndexesToHira : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            CREATE INDEX idx_ra_latest_lookup
            ON risk_assessments (organisation_id, risk_assessment_type_id,
            revision_number, modified_on);
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            DROP INDEX idx_ra_latest_lookup ON risk_assessments;
        ");
    }
}
