/*
 * Copies rows from sixteen per-module history tables into the shared audit_log_history table, with
 * one INSERT ... SELECT per entity type. Each private Backfill method only fills a
 * BackfillHistorySpec with a source table, an entity join, a module name and the SQL expressions
 * for each audit column, and BackfillHistory splices these into one query template. The query
 * finds module_id by joining acm_modules on the module name and reads the organisation from the
 * joined entity table. It keeps only rows whose status expression equals 1 and skips any row
 * already present in audit_log_history, so running Up again inserts no duplicates.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_39
{
    [Migration(260331130500)]
    public sealed class BackfillAuditLogHistoryForMigratedEntityTypes : Migration
    {
        /// <summary>
        /// Organisation ids come from the joined entity row, aliased ent, and not from the history
        /// row; most entity tables name the column organisation_id, while health_checkup_setup uses
        /// org_id.
        /// </summary>
        private const string OrganisationIdSql = "ent.organisation_id";
        private const string HealthSetupOrganisationIdSql = "ent.org_id";
        /// <summary>
        /// Plain column references on the history row, which the query template aliases as src.
        /// </summary>
        private const string CreatedOnSql = "src.created_on";
        private const string CommentedBySql = "src.commented_by";
        private const string StatusSql = "src.status";
        private const string CreatedBySql = "src.created_by";
        /// <summary>
        /// Some history tables tag rows with a numeric entity_type and are matched on 2 here; the
        /// others tag rows with a type name, and their specs write their own string predicate.
        /// </summary>
        private const string SourceEntityTypeTwoSql = "src.entity_type = 2";
        /// <summary>
        /// COALESCE takes the first non-null value. A row whose modified_on is NULL gets its
        /// created_on as modified_on, and the longest chain tries modified_by, then commented_by,
        /// then created_by.
        /// </summary>
        private const string ModifiedOnFallbackSql = "COALESCE(src.modified_on, src.created_on)";
        private const string CommentedByCreatedBySql = "COALESCE(src.commented_by, src.created_by)";
        private const string ModifiedByCreatedSql = "COALESCE(src.modified_by, src.created_by)";
        private const string ModifiedByCommentedSql = "COALESCE(src.modified_by, src.commented_by, src.created_by)";
        /// <summary>
        /// A constant status for sources whose own status column is not read: it writes status 1,
        /// and the "= 1" filter in BackfillHistory becomes true for every row, so no row is dropped
        /// because of its status.
        /// </summary>
        private const string ActiveStatusSql = "1";
        /// <summary>
        /// Both sides are converted to utf8mb4 under the same case-insensitive collation, so tables
        /// with different character sets or collations compare without a collation conflict. NULL
        /// becomes an empty string, so two NULL comments count as equal, and comments that differ
        /// only in letter case also match.
        /// </summary>
        private const string CommentsComparisonSql = @"
                    CONVERT(COALESCE(alh.comments, '') USING utf8mb4) COLLATE utf8mb4_unicode_ci =
                    CONVERT(COALESCE(src.comments, '') USING utf8mb4) COLLATE utf8mb4_unicode_ci";

        /// <summary>
        /// Each call runs its own INSERT ... SELECT. It reads only its own history table and writes
        /// rows tagged with its own entity_type and module, so no call depends on another call's
        /// result.
        /// </summary>
        public override void Up()
        {
            BackfillHealthType();
            BackfillSafetyKaizenCategory();
            BackfillTaskCategory();
            BackfillAuditType();
            BackfillRiskAssessmentType();
            BackfillMocCategory();
            BackfillLibraryCategory();
            BackfillPpeItem();
            BackfillPeriodicHealthCheckupType();
            BackfillIncidentManagementCategory();
            BackfillInvestigationCategory();
            BackfillDivision();
            BackfillInspectionType();
            BackfillPtwSetup();
            BackfillWorkPermitCategory();
            BackfillEnergyType();
        }

        /// <summary>
        /// Rollback removes nothing: rows inserted by Up stay in audit_log_history, and running Up
        /// again afterwards finds them through the NOT EXISTS check and inserts nothing for them.
        /// </summary>
        public override void Down()
        {
        }

        /// <summary>
        /// Passes the same expression twice, so created_on and modified_on both come from
        /// created_on, and created_by and modified_by both come from commented_by.
        /// </summary>
        private void BackfillHealthType()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "health_history",
                EntityJoinSql = "INNER JOIN health_type ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Health",
                TargetEntityType = "HealthType",
                SourceEntityTypePredicate = "src.entity_type = 'HealthType'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = CreatedOnSql,
                CreatedByExpression = CommentedBySql,
                ModifiedBySql = CommentedBySql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Matches source rows by the numeric tag 2 and falls back only between modified_by and
        /// created_by; commented_by is never read.
        /// </summary>
        private void BackfillSafetyKaizenCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "safety_kaizen_history",
                EntityJoinSql = "INNER JOIN safety_kaizen_categories ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Safety Kaizen",
                TargetEntityType = "SafetyKaizenCategory",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CreatedBySql,
                ModifiedBySql = ModifiedByCreatedSql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Authorship prefers commented_by and falls back to created_by; modified_by tries
        /// modified_by, then commented_by, then created_by.
        /// </summary>
        private void BackfillTaskCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "task_history",
                EntityJoinSql = "INNER JOIN task_categories ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Tasks",
                TargetEntityType = "TaskCategory",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CommentedByCreatedBySql,
                ModifiedBySql = ModifiedByCommentedSql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Audit history tags rows by name, so the predicate compares entity_type with the string
        /// 'AuditType'.
        /// </summary>
        private void BackfillAuditType()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "audit_history",
                EntityJoinSql = "INNER JOIN audit_types ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Audit Management",
                TargetEntityType = "AuditType",
                SourceEntityTypePredicate = "src.entity_type = 'AuditType'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CreatedBySql,
                ModifiedBySql = ModifiedByCreatedSql,
                StatusExpression = StatusSql
            });
        }

        private void BackfillRiskAssessmentType()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "risk_assessment_history",
                EntityJoinSql = "INNER JOIN risk_assessment_types ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "HIRA",
                TargetEntityType = "RiskAssessmentType",
                SourceEntityTypePredicate = "src.entity_type = 'RiskAssessmentType'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CommentedByCreatedBySql,
                ModifiedBySql = ModifiedByCommentedSql,
                StatusExpression = StatusSql
            });
        }

        private void BackfillMocCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "moc_history",
                EntityJoinSql = "INNER JOIN moc_categories ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "MOC",
                TargetEntityType = "MocCategory",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CreatedBySql,
                ModifiedBySql = ModifiedByCreatedSql,
                StatusExpression = StatusSql
            });
        }

        private void BackfillLibraryCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "library_history",
                EntityJoinSql = "INNER JOIN library_categories ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Library",
                TargetEntityType = "LibraryCategory",
                SourceEntityTypePredicate = "src.entity_type = 'LibraryCategory'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CommentedByCreatedBySql,
                ModifiedBySql = ModifiedByCommentedSql,
                StatusExpression = StatusSql
            });
        }

        private void BackfillPpeItem()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "ppe_history",
                EntityJoinSql = "INNER JOIN organisation_ppe_items ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "PPE Issuance",
                TargetEntityType = "PPEItem",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CreatedBySql,
                ModifiedBySql = ModifiedByCreatedSql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// The only spec that reads the organisation from ent.org_id. Source rows are selected by
        /// the name 'HealthCheckupSetup' but written with the entity type
        /// PeriodicHealthCheckupType.
        /// </summary>
        private void BackfillPeriodicHealthCheckupType()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "periodic_health_checkup_history",
                EntityJoinSql = "INNER JOIN health_checkup_setup ent ON ent.id = src.entity_id",
                OrganisationIdExpression = HealthSetupOrganisationIdSql,
                ModuleName = "Periodic Health Checkup",
                TargetEntityType = "PeriodicHealthCheckupType",
                SourceEntityTypePredicate = "src.entity_type = 'HealthCheckupSetup'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = CreatedOnSql,
                CreatedByExpression = CommentedBySql,
                ModifiedBySql = CommentedBySql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Shares the module name 'Incident Management' with BackfillInvestigationCategory, so rows
        /// from the two tables get the same module_id and differ only in entity_type.
        /// </summary>
        private void BackfillIncidentManagementCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "incident_management_incident_history",
                EntityJoinSql = "INNER JOIN incident_management_incident_categories ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Incident Management",
                TargetEntityType = "IncidentManagementIncidentCategory",
                SourceEntityTypePredicate = "src.entity_type = 'IncidentManagementIncidentCategory'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = CreatedOnSql,
                CreatedByExpression = CommentedBySql,
                ModifiedBySql = CommentedBySql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Uses the same module as the incident category backfill, but takes its modified values
        /// from the full fallback chains.
        /// </summary>
        private void BackfillInvestigationCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "incident_management_investigation_history",
                EntityJoinSql = "INNER JOIN incident_management_investigation_category ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Incident Management",
                TargetEntityType = "InvestigationCategory",
                SourceEntityTypePredicate = "src.entity_type = 'InvestigationCategory'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CommentedByCreatedBySql,
                ModifiedBySql = ModifiedByCommentedSql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Division rows are filed under the module named 'Tickets' and take every date and user
        /// column from created_on and commented_by.
        /// </summary>
        private void BackfillDivision()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "division_history",
                EntityJoinSql = "INNER JOIN organisation_divisions ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Tickets",
                TargetEntityType = "Division",
                SourceEntityTypePredicate = "src.entity_type = 'Division'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = CreatedOnSql,
                CreatedByExpression = CommentedBySql,
                ModifiedBySql = CommentedBySql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Uses ActiveStatusSql, so every inspection-type history row tagged 2 is copied with
        /// status 1, whatever its own status column holds.
        /// </summary>
        private void BackfillInspectionType()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "inspection_history",
                EntityJoinSql = "INNER JOIN inspection_types ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Inspections",
                TargetEntityType = "InspectionType",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = CreatedOnSql,
                CreatedByExpression = CommentedBySql,
                ModifiedBySql = CommentedBySql,
                StatusExpression = ActiveStatusSql
            });
        }

        /// <summary>
        /// Also uses ActiveStatusSql, so PTW setup history is copied without any status filter and
        /// always gets status 1.
        /// </summary>
        private void BackfillPtwSetup()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "ptw_history",
                EntityJoinSql = "INNER JOIN ptw_configurations ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Permit to work",
                TargetEntityType = "PtwSetup",
                SourceEntityTypePredicate = "src.entity_type = 'PtwSetup'",
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CommentedByCreatedBySql,
                ModifiedBySql = ModifiedByCommentedSql,
                StatusExpression = ActiveStatusSql
            });
        }

        private void BackfillWorkPermitCategory()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "work_permit_history",
                EntityJoinSql = "INNER JOIN work_permit_categories ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Work Permit",
                TargetEntityType = "WorkPermitCategory",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CreatedBySql,
                ModifiedBySql = ModifiedByCreatedSql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Energy types are joined to esg_purchase_material_types and filed under the module named
        /// 'Esg'.
        /// </summary>
        private void BackfillEnergyType()
        {
            BackfillHistory(new BackfillHistorySpec
            {
                SourceTable = "energy_history",
                EntityJoinSql = "INNER JOIN esg_purchase_material_types ent ON ent.id = src.entity_id",
                OrganisationIdExpression = OrganisationIdSql,
                ModuleName = "Esg",
                TargetEntityType = "EnergyType",
                SourceEntityTypePredicate = SourceEntityTypeTwoSql,
                CreatedOnExpression = CreatedOnSql,
                ModifiedOnSql = ModifiedOnFallbackSql,
                CreatedByExpression = CreatedBySql,
                ModifiedBySql = ModifiedByCreatedSql,
                StatusExpression = StatusSql
            });
        }

        /// <summary>
        /// Builds one INSERT ... SELECT from the spec by string interpolation. Every spec value
        /// must therefore be a SQL fragment that is valid against the aliases src (history row),
        /// ent (entity row) and am (module row); ModuleName and TargetEntityType go inside single
        /// quotes, and the rest are inserted verbatim.
        /// </summary>
        private void BackfillHistory(BackfillHistorySpec spec)
        {
            // old_value and new_value are always NULL, since only comments are copied. No rows
            // come out if no acm_modules row has the exact module name, and the entity join drops
            // history rows whose entity row no longer exists. NOT EXISTS reuses the SELECT's
            // expressions, so a row already copied with the same module, entity, type,
            // organisation, created_on, created_by and comments is skipped.
            Execute.Sql($@"
            INSERT INTO audit_log_history
            (
                module_id,
                entity_id,
                entity_type,
                organisation_id,
                comments,
                old_value,
                new_value,
                created_on,
                modified_on,
                created_by,
                modified_by,
                status
            )
            SELECT
                am.id AS module_id,
                src.entity_id,
                '{spec.TargetEntityType}' AS entity_type,
                {spec.OrganisationIdExpression} AS organisation_id,
                src.comments,
                NULL AS old_value,
                NULL AS new_value,
                {spec.CreatedOnExpression} AS created_on,
                {spec.ModifiedOnSql} AS modified_on,
                {spec.CreatedByExpression} AS created_by,
                {spec.ModifiedBySql} AS modified_by,
                {spec.StatusExpression} AS status
            FROM {spec.SourceTable} src
            INNER JOIN acm_modules am
                ON am.name = '{spec.ModuleName}'
            {spec.EntityJoinSql}
            WHERE {spec.SourceEntityTypePredicate}
              AND {spec.StatusExpression} = 1
              AND NOT EXISTS
              (
                  SELECT 1
                  FROM audit_log_history alh
                  WHERE alh.module_id = am.id
                    AND alh.entity_id = src.entity_id
                    AND alh.entity_type = '{spec.TargetEntityType}'
                    AND alh.organisation_id = {spec.OrganisationIdExpression}
                    AND alh.created_on = {spec.CreatedOnExpression}
                    AND alh.created_by = {spec.CreatedByExpression}
                    AND {CommentsComparisonSql}
              );");
        }

        /// <summary>
        /// Holds the per-entity pieces that BackfillHistory splices into its SQL. Every Backfill
        /// method sets all eleven properties, and the init-only setters keep a spec unchanged once
        /// it is built.
        /// </summary>
        private sealed class BackfillHistorySpec
        {
            public string SourceTable { get; init; } = string.Empty;
            public string EntityJoinSql { get; init; } = string.Empty;
            public string OrganisationIdExpression { get; init; } = string.Empty;
            public string ModuleName { get; init; } = string.Empty;
            public string TargetEntityType { get; init; } = string.Empty;
            public string SourceEntityTypePredicate { get; init; } = string.Empty;
            public string CreatedOnExpression { get; init; } = string.Empty;
            /// <summary>
            /// ModifiedOnSql and ModifiedBySql only feed the inserted values, while
            /// CreatedOnExpression and CreatedByExpression are also reused in the duplicate check.
            /// </summary>
            public string ModifiedOnSql { get; init; } = string.Empty;
            public string CreatedByExpression { get; init; } = string.Empty;
            /// <summary>
            /// Used twice: as the status value written and in the WHERE filter that requires it to
            /// equal 1.
            /// </summary>
            public string ModifiedBySql { get; init; } = string.Empty;
            public string StatusExpression { get; init; } = string.Empty;
        }
    }
}
