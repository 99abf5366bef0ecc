/*
 * Adds nullable validated and released user and time columns to the incident and investigation
 * tables, and indexes each of the user columns. Up runs one raw SQL batch holding both ALTER TABLE
 * statements, then creates four single-column indexes. Down removes those indexes before it drops
 * the columns. The table names are shared constants, so both directions touch the same two tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41;

/// <summary>
/// FluentMigrator applies migrations in ascending version order, so this runs before
/// BackfillValidatedAndReleasedFields, whose number is larger and which fills these columns.
/// </summary>
[Migration(260412192500)]
public class AddValidatedAndReleasedColumns : Migration
{
    /// <summary>
    /// Each constant is backtick-quoted inside the raw SQL and also passed to the index builders,
    /// so changing it here moves both.
    /// </summary>
    private const string IncidentTable = "incident_management_incidents";
    private const string InvestigationTable = "incident_management_investigation";

    /// <summary>
    /// Every new column defaults to NULL, so existing rows stay valid and the backfill can spot
    /// unfilled rows with IS NULL. Only the _by columns are indexed; the _on timestamps are not.
    /// </summary>
    public override void Up()
    {
        // Add columns for Incidents table
        Execute.Sql(
            $@"
            ALTER TABLE `{IncidentTable}`
            ADD COLUMN `incident_validated_by` int(11) DEFAULT NULL,
            ADD COLUMN `incident_validated_on` datetime DEFAULT NULL,
            ADD COLUMN `incident_report_released_by` int(11) DEFAULT NULL,
            ADD COLUMN `incident_report_released_on` datetime DEFAULT NULL;

            ALTER TABLE `{InvestigationTable}`
            ADD COLUMN `investigation_validated_by` int(11) DEFAULT NULL,
            ADD COLUMN `investigation_validated_on` datetime DEFAULT NULL,
            ADD COLUMN `investigation_report_released_by` int(11) DEFAULT NULL,
            ADD COLUMN `investigation_report_released_on` datetime DEFAULT NULL;
        "
        );

        // Create indexes
        Create.Index("idx_incident_validated_by")
            .OnTable(IncidentTable)
            .OnColumn("incident_validated_by");

        Create.Index("idx_incident_report_released_by")
            .OnTable(IncidentTable)
            .OnColumn("incident_report_released_by");

        Create.Index("idx_investigation_validated_by")
            .OnTable(InvestigationTable)
            .OnColumn("investigation_validated_by");

        Create.Index("idx_investigation_report_released_by")
            .OnTable(InvestigationTable)
            .OnColumn("investigation_report_released_by");
    }

    /// <summary>
    /// The indexes are dropped before the columns so that each Delete.Index still finds its index.
    /// The DROP COLUMN batch at the end then removes the columns themselves.
    /// </summary>
    public override void Down()
    {
        // Drop indexes
        Delete.Index("idx_incident_validated_by").OnTable(IncidentTable);
        Delete
            .Index("idx_incident_report_released_by")
            .OnTable(IncidentTable);
        Delete
            .Index("idx_investigation_validated_by")
            .OnTable(InvestigationTable);
        Delete
            .Index("idx_investigation_report_released_by")
            .OnTable(InvestigationTable);

        // Drop columns
        Execute.Sql(
            $@"
            ALTER TABLE `{IncidentTable}`
            DROP COLUMN `incident_validated_by`,
            DROP COLUMN `incident_validated_on`,
            DROP COLUMN `incident_report_released_by`,
            DROP COLUMN `incident_report_released_on`;

            ALTER TABLE `{InvestigationTable}`
            DROP COLUMN `investigation_validated_by`,
            DROP COLUMN `investigation_validated_on`,
            DROP COLUMN `investigation_report_released_by`,
            DROP COLUMN `investigation_report_released_on`;
        "
        );
    }
}
