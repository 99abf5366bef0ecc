using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    [Migration(250624162601)]
    public class AddEntityTypeAndRenameRiskAssessmentId : Migration
    {
        /// <summary>
        /// entity_type is NOT NULL with no default, so the values MySQL gives existing rows must be
        /// updated with a real type.
        /// </summary>
        public override void Up()
        {
            // Step 1: Rename the risk_assessment_id column to entity_id
            Rename.Column("risk_assessment_id")
                .OnTable("risk_assessment_history")
                .To("entity_id");

            // Step 2: Add the entity_type column
            Alter.Table("risk_assessment_history")
                .AddColumn("entity_type").AsCustom("ENUM('RiskAssessment', 'RiskAssessmentType')").NotNullable();

            // Step 3: Drop the foreign key constraint
            Delete.ForeignKey("fk_risk_assessment").OnTable("risk_assessment_history");
        }

        /// <summary>
        /// The foreign key dropped in Up is not restored, and any rows that point at a
        /// RiskAssessmentType keep those ids under risk_assessment_id.
        /// </summary>
        public override void Down()
        {
            // Step 1: Drop the entity_type column
            Delete.Column("entity_type").FromTable("risk_assessment_history");

            // Step 2: Rename the entity_id column back to risk_assessment_id
            Rename.Column("entity_id")
                .OnTable("risk_assessment_history")
                .To("risk_assessment_id");
        }
    }
}
