/*
 * Creates a link table that joins risk assessment types to risk assessment activities. It has
 * audit columns, an index on each link column and a cascading foreign key from each link column to
 * the id of its parent table. Up checks for the table, each index and each foreign key before
 * creating it, so a partly applied run can be repeated. Down drops the two foreign keys, then the
 * two indexes, then the table, all inside a check that the table exists. The Rule values used for
 * the foreign keys come from System.Data.
 */
using System.Data;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number and records it
    /// once applied; Down runs when rolling back past it.
    /// </summary>
    [Migration(260119234567)]
    public sealed class AddHiraTypeActivites : Migration
    {
        #region Constants

        /// <summary>
        /// Up and Down share these constants for every table, index and constraint name, so Down
        /// always looks for exactly the names Up created.
        /// </summary>
        private const string TableName = "risk_assessment_type_activities";

        private const string RiskAssessmentTypesTable = "risk_assessment_types";
        private const string RiskAssessmentActivitiesTable = "risk_assessment_activities";

        private const string ColId = "id";
        private const string ColRiskAssessmentTypeId = "risk_assessment_type_id";
        private const string ColRiskAssessmentActivityId = "risk_assessment_activity_id";

        private const string ColCreatedOn = "created_on";
        private const string ColCreatedBy = "created_by";
        private const string ColModifiedOn = "modified_on";
        private const string ColModifiedBy = "modified_by";
        private const string ColStatus = "status";

        /// <summary>
        /// AsCustom passes these type names through unchanged, so each must be valid in the target
        /// database's own dialect.
        /// </summary>
        private const string IntUnsigned = "INT UNSIGNED";
        private const string TinyInt = "TINYINT";
        private const string DateTime = "DATETIME";

        private const string IndexRiskAssessmentTypeId =
            "idx_ra_type_activities_ra_type_id";

        private const string IndexRiskAssessmentActivityId =
            "idx_ra_type_activities_ra_activity_id";

        private const string ForeignKeyRiskAssessmentTypeId =
            "fk_ra_type_activities_ra_types_id";

        private const string ForeignKeyRiskAssessmentActivityId =
            "fk_ra_type_activities_ra_activities_id";
        #endregion

        public override void Up()
        {
            #region Create Table

            // Table creation is skipped entirely whenever a table of this name exists, even if its
            // columns differ from the definition below.
            if (!Schema.Table(TableName).Exists())
            {
                // created_on and modified_on default to the current date and time, but created_by,
                // modified_by and status have no default, so every insert must supply them.
                Create.Table(TableName)
                    .WithColumn(ColId)
                        .AsCustom(IntUnsigned)
                        .PrimaryKey()
                        .Identity()

                    .WithColumn(ColRiskAssessmentTypeId)
                        .AsInt32()
                        .NotNullable()

                    .WithColumn(ColRiskAssessmentActivityId)
                        .AsInt32()
                        .NotNullable()

                    .WithColumn(ColCreatedOn)
                        .AsCustom(DateTime)
                        .NotNullable()
                        .WithDefault(SystemMethods.CurrentDateTime)

                    .WithColumn(ColCreatedBy)
                        .AsInt32()
                        .NotNullable()

                    .WithColumn(ColModifiedOn)
                        .AsCustom(DateTime)
                        .NotNullable()
                        .WithDefault(SystemMethods.CurrentDateTime)

                    .WithColumn(ColModifiedBy)
                        .AsInt32()
                        .NotNullable()

                    .WithColumn(ColStatus)
                        .AsCustom(TinyInt)
                        .NotNullable();
            }

            #endregion

            #region Indexes

            // Each index is checked and created separately, so a table left by an earlier run
            // still gets whichever index is missing.
            if (!Schema.Table(TableName).Index(IndexRiskAssessmentTypeId).Exists())
            {
                Create.Index(IndexRiskAssessmentTypeId)
                    .OnTable(TableName)
                    .OnColumn(ColRiskAssessmentTypeId).Ascending();
            }

            if (!Schema.Table(TableName).Index(IndexRiskAssessmentActivityId).Exists())
            {
                Create.Index(IndexRiskAssessmentActivityId)
                    .OnTable(TableName)
                    .OnColumn(ColRiskAssessmentActivityId)
                    .Ascending();
            }

            #endregion

            #region Foreign Keys

            if (!Schema.Table(TableName)
                    .Constraint(ForeignKeyRiskAssessmentTypeId).Exists())
            {
                // Deleting a risk assessment type deletes its link rows here through the cascade,
                // while changes to the parent id are not cascaded.
                Create.ForeignKey(ForeignKeyRiskAssessmentTypeId)
                    .FromTable(TableName)
                        .ForeignColumn(ColRiskAssessmentTypeId)
                    .ToTable(RiskAssessmentTypesTable)
                        .PrimaryColumn(ColId)
                    .OnDelete(Rule.Cascade)
                    .OnUpdate(Rule.None);
            }

            if (!Schema.Table(TableName)
                    .Constraint(ForeignKeyRiskAssessmentActivityId).Exists())
            {
                Create.ForeignKey(ForeignKeyRiskAssessmentActivityId)
                    .FromTable(TableName)
                        .ForeignColumn(ColRiskAssessmentActivityId)
                    .ToTable(RiskAssessmentActivitiesTable)
                        .PrimaryColumn(ColId)
                    .OnDelete(Rule.Cascade)
                    .OnUpdate(Rule.None);
            }

            #endregion
        }

        /// <summary>
        /// Foreign keys are dropped before the indexes because MySQL refuses to drop an index that
        /// a foreign key still needs for its column.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table(TableName).Exists())
            {
                if (Schema.Table(TableName)
                        .Constraint(ForeignKeyRiskAssessmentActivityId).Exists())
                {
                    Delete.ForeignKey(ForeignKeyRiskAssessmentActivityId)
                          .OnTable(TableName);
                }

                if (Schema.Table(TableName)
                        .Constraint(ForeignKeyRiskAssessmentTypeId).Exists())
                {
                    Delete.ForeignKey(ForeignKeyRiskAssessmentTypeId)
                          .OnTable(TableName);
                }

                if (Schema.Table(TableName)
                        .Index(IndexRiskAssessmentActivityId).Exists())
                {
                    Delete.Index(IndexRiskAssessmentActivityId)
                          .OnTable(TableName);
                }

                if (Schema.Table(TableName)
                        .Index(IndexRiskAssessmentTypeId).Exists())
                {
                    Delete.Index(IndexRiskAssessmentTypeId)
                          .OnTable(TableName);
                }

                // Dropping the table also discards any remaining link rows; if the table is
                // absent, Down does nothing at all.
                Delete.Table(TableName);
            }
        }
    }
}
