/*
 * Splits the incident management module into FIR and Investigation. The existing portal and app
 * modules are renamed to FIR, Investigation modules are created alongside them, and each portal
 * module is linked to its app module in acm_app_modules_lookup. Up runs these steps in dependency
 * order, and every insert is guarded by NOT EXISTS so repeating the SQL adds no duplicates. Down
 * renames FIR back and removes the Investigation rows and links.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    [Migration(260407120000, TransactionBehavior.Default)]
    public class SplitIncidentManagementIntoFirAndInvestigationModules : Migration
    {
        /// <summary>
        /// These names are interpolated into the SQL in CreateOrUpdateInvestigationModule and Down.
        /// The other steps spell the same names as literals, so a changed name must be edited in
        /// both places.
        /// </summary>
        private const string AcmModules = "acm_modules";
        private const string OrganisationModules = "organisation_modules";
        private const string AcmAppModulesLookup = "acm_app_modules_lookup";

        private const string OldIncidentManagement = "Incident Management";
        private const string Fir = "FIR";
        private const string Investigation = "Investigation";

        private const string OldAppIncidentManagement = "app-Incident Management";
        private const string AppFir = "app-FIR";
        private const string AppInvestigation = "app-Investigation";

        /// <summary>
        /// Fixed id given to the Investigation row in both acm_modules and organisation_modules;
        /// Down deletes only rows that have both this id and the Investigation name.
        /// </summary>
        private const int InvestigationModuleId = 500;

        public override void Up()
        {
            // The Execute.Sql calls run in the order they are declared, so safe-update mode stays
            // off for every name-based update in between.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Renames must precede the lookup steps, which find rows by modules = 'FIR' and name =
            // 'app-FIR'; under the old names those joins match nothing.
            RenameIncidentManagementToFir();
            CreateOrUpdateInvestigationModule();

            RenameAppModuleToFir();
            CreateAppInvestigationModule();

            CreateFirAppModuleLookup();
            CreateInvestigationAppModuleLookup();

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        private void RenameIncidentManagementToFir()
        {
            // If no row is named Incident Management, both updates change nothing.
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'FIR',
                description = 'Module for FIR'
            WHERE name = 'Incident Management';

            UPDATE organisation_modules
            SET modules = 'FIR'
            WHERE modules = 'Incident Management';
        ");
        }

        private void CreateOrUpdateInvestigationModule()
        {
            // The insert runs only when neither id 500 nor the name Investigation is taken; the
            // update then forces name, description and status 1 onto id 500. Example: if id 500
            // already holds another module, the insert is skipped and that row is renamed to
            // Investigation; if Investigation exists under another id and 500 is free, nothing
            // changes.
            Execute.Sql($@"
            INSERT INTO {AcmModules} (id, name, description, status)
            SELECT {InvestigationModuleId}, '{Investigation}', 'Module for {Investigation}', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM {AcmModules} WHERE id = {InvestigationModuleId}
            )
            AND NOT EXISTS (
                SELECT 1 FROM {AcmModules} WHERE name = '{Investigation}'
            );

            UPDATE {AcmModules}
            SET name = '{Investigation}',
                description = 'Module for {Investigation}',
                status = 1
            WHERE id = {InvestigationModuleId};

            INSERT INTO {OrganisationModules}
                (id, modules, is_mandatory, is_visible, position)
            SELECT {InvestigationModuleId}, '{Investigation}', 0, 1, 0
            WHERE NOT EXISTS (
                SELECT 1 FROM {OrganisationModules}
                WHERE id = {InvestigationModuleId}
                   OR modules = '{Investigation}'
            );

            UPDATE {OrganisationModules}
            SET modules = '{Investigation}'
            WHERE id = {InvestigationModuleId};
        ");
        }

        private void RenameAppModuleToFir()
        {
            Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'app-FIR',
                description = 'App Module for FIR'
            WHERE name = 'app-Incident Management';
        ");
        }

        private void CreateAppInvestigationModule()
        {
            // No id is given here, so the lookup step finds this row by name.
            Execute.Sql(@"
            INSERT INTO acm_modules (name, description, status)
            SELECT 'app-Investigation', 'App Module for Investigation', 1
            WHERE NOT EXISTS (
                SELECT 1 FROM acm_modules WHERE name = 'app-Investigation'
            );
        ");
        }

        private void CreateFirAppModuleLookup()
        {
            // Inserts one link for each not-yet-linked pair of an organisation_modules row named
            // FIR and an acm_modules row named app-FIR, with created_by, modified_by and status
            // set to 1.
            Execute.Sql(@"
            INSERT INTO acm_app_modules_lookup
                (
                    acm_portal_module_id,
                    acm_app_module_id,
                    created_on,
                    created_by,
                    modified_on,
                    modified_by,
                    status
                )
            SELECT om.id,
                   am.id,
                   NOW(),
                   1,
                   NOW(),
                   1,
                   1
            FROM organisation_modules om
            JOIN acm_modules am ON am.name = 'app-FIR'
            WHERE om.modules = 'FIR'
              AND NOT EXISTS (
                    SELECT 1
                    FROM acm_app_modules_lookup aaml
                    WHERE aaml.acm_portal_module_id = om.id
                      AND aaml.acm_app_module_id = am.id
                );
        ");
        }

        private void CreateInvestigationAppModuleLookup()
        {
            // Depends on both Investigation modules created earlier in Up; if either is missing,
            // the join yields no rows.
            Execute.Sql(@"
            INSERT INTO acm_app_modules_lookup
                (
                    acm_portal_module_id,
                    acm_app_module_id,
                    created_on,
                    created_by,
                    modified_on,
                    modified_by,
                    status
                )
            SELECT om.id,
                   am.id,
                   NOW(),
                   1,
                   NOW(),
                   1,
                   1
            FROM organisation_modules om
            JOIN acm_modules am ON am.name = 'app-Investigation'
            WHERE om.modules = 'Investigation'
              AND NOT EXISTS (
                    SELECT 1
                    FROM acm_app_modules_lookup aaml
                    WHERE aaml.acm_portal_module_id = om.id
                      AND aaml.acm_app_module_id = am.id
                );
        ");
        }

        public override void Down()
        {
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // Investigation links are deleted before the module rows because the delete finds them
            // by joining on those rows.
            Execute.Sql($@"
            UPDATE {AcmModules}
            SET name = '{OldIncidentManagement}',
                description = 'Module for {OldIncidentManagement}'
            WHERE name = '{Fir}';

            UPDATE {OrganisationModules}
            SET modules = '{OldIncidentManagement}'
            WHERE modules = '{Fir}';

            DELETE aaml
            FROM {AcmAppModulesLookup} aaml
            JOIN {OrganisationModules} om ON om.id = aaml.acm_portal_module_id
            JOIN {AcmModules} am ON am.id = aaml.acm_app_module_id
            WHERE om.modules = '{Investigation}'
                AND am.name = '{AppInvestigation}';

            DELETE FROM {OrganisationModules}
            WHERE id = {InvestigationModuleId}
              AND modules = '{Investigation}';

            DELETE FROM {AcmModules}
            WHERE id = {InvestigationModuleId}
              AND name = '{Investigation}';

            UPDATE {AcmModules}
            SET name = '{OldAppIncidentManagement}',
                description =
                    'App interface for managing and viewing Incident-related data and reports'
            WHERE name = '{AppFir}';

            DELETE FROM {AcmModules}
            WHERE name = '{AppInvestigation}';
        ");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }
    }
}
