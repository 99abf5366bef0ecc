/*
 * Turns the single KPI module into the Employee KPI Definition module, in both the module
 * catalogue and the organisation module table, then adds five more KPI modules and links them to
 * organisations. Up runs two SQL batches. The first renames the module and inserts the catalogue
 * rows. The second copies those rows' ids and names into organisation_modules, so it has to run
 * after the inserts.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number.
    /// </summary>
    [Migration(251219143515)]
    public class AddKpiModulesChanges : Migration
    {
        private const string AcmModules = "acm_modules";
        private const string OrgModules = "organisation_modules";
        private const string OldKpi = "KPI";
        private const string EmpKpiDef = "Employee KPI Definition";
        private const string EmpKpiReport = "Employee KPI Report";
        private const string EmpKpiSummary = "Employee KPI Summary";
        private const string PlantKpiDef = "Plant KPI Definition";
        private const string PlantKpiReport = "Plant KPI Report";
        private const string PlantKpiSummary = "Plant KPI Summary";

        public override void Up()
        {
            // Turns off MySQL safe-update mode for the session, so the UPDATEs are not rejected
            // for filtering on name rather than on a key column.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            Execute.Sql($@"
            UPDATE {AcmModules}
            SET name = '{EmpKpiDef}',
                description = 'Module for Employee KPI Definition'
            WHERE name = '{OldKpi}';

            UPDATE {OrgModules}
            SET modules = '{EmpKpiDef}'
            WHERE modules = '{OldKpi}';

            INSERT INTO {AcmModules} (name, description, status)
            VALUES
                ('{EmpKpiReport}', 'Module for Employee KPI Report', 1),
                ('{EmpKpiSummary}', 'Module for Employee KPI Summary', 1),
                ('{PlantKpiDef}', 'Module for Plant KPI Definition', 1),
                ('{PlantKpiReport}', 'Module for Plant KPI Report', 1),
                ('{PlantKpiSummary}', 'Module for Plant KPI Summary', 1);
        ");

            // NOT EXISTS skips any module id that already has an organisation_modules row, so
            // rerunning this batch adds no duplicates. New rows are optional (is_mandatory 0) and
            // visible.
            Execute.Sql($@"
            INSERT INTO {OrgModules} (id, modules, is_mandatory, is_visible)
            SELECT am.id, am.name, 0, 1
            FROM {AcmModules} am
            WHERE am.name IN (
                '{EmpKpiReport}',
                '{EmpKpiSummary}',
                '{PlantKpiDef}',
                '{PlantKpiReport}',
                '{PlantKpiSummary}'
            )
            AND NOT EXISTS (
                SELECT 1 FROM {OrgModules} om WHERE om.id = am.id
            );
        ");
        }

        public override void Down()
        {
            // Deletes the five added modules and the renamed Employee KPI Definition row from
            // acm_modules, matching them by name.
            Execute.Sql($@"
            DELETE FROM {AcmModules}
            WHERE name IN (
                '{EmpKpiReport}',
                '{EmpKpiSummary}',
                '{PlantKpiDef}',
                '{PlantKpiReport}',
                '{PlantKpiSummary}',
                '{EmpKpiDef}'
            );
        ");
        }
    }
}
