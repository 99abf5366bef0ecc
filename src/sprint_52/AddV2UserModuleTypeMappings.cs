/*
 * Gives users module-type-0 mapping rows for a fixed set of acm_modules, one row per active
 * organisation membership, active role held in that organisation and matching active module. Up
 * does this in one INSERT ... SELECT over users, memberships, roles and modules. Down deletes
 * type-0 rows for the same module names. BuildSqlList turns the name array into a quoted SQL IN
 * list, and both directions use it, so they match exactly the same names.
 */
using FluentMigrator;
using System.Linq;

namespace IncidentReporter.Migrations.Migrations.sprint_52
{
    /// <summary>
    /// Adds v2_user module type mappings for a fixed list of v2 modules.
    ///
    /// Mapping strategy:
    /// - user -> organisations where the user is active
    /// - organisation -> acm_roles using user_acm_role(org_id)
    /// - v2 module name -> acm_modules.name
    /// - define known v2_user module type as 0
    ///
    /// The row is inserted only when the matching acm_modules row exists and
    /// the same organisation/user/role/module/module-type mapping does not already exist.
    /// </summary>
    [Migration(260727121000)]
    public class AddV2UserModuleTypeMappings : Migration
    {
        private const string TableName = "user_module_type_mapping";
        /// <summary>
        /// Spliced into the SQL unquoted, so it must stay a numeric literal; Up's insert and
        /// duplicate check and Down's delete all use it, which keeps the rollback limited to type-0
        /// rows.
        /// </summary>
        private const string ModuleTypeZero = "0";
        /// <summary>
        /// Written as both created_by and modified_by on every inserted row.
        /// </summary>
        private const string SystemUserId = "1";

        /// <summary>
        /// Names are compared exactly with acm_modules.name; a name with no active acm_modules row
        /// adds no rows and raises no error.
        /// </summary>
        private static readonly string[] TargetModuleNames =
        {
            "Pre Startup Safety Review",
            "Investigations",
            "FIR",
            "Safety Alerts",
            "Action Trackers",
            "Work Permit V2",
            "Inspection V2",
            "PMC V2",
            "Training Courses V2",
            "Quality Management",
            "TNI V2",
            "Training Register V2",
            "Environment Management",
            "HIRA V2",
            "Audit V2",
            "Dashboard V2",
            "Safety Kaizen V2",
            "Moc V2",
            "Health V2",
            "Library V2",
            "Precast",
            "r6",
            "r5",
            "r4",
            "Consequence Management",
            "Kiken Yochi Training",
            "Toolbox Talk",
            "Inventory",
            "Visitor Management",
            "Preventive Maintenance",
            "Breakdown Maintenance"
        };

        public override void Up()
        {
            var moduleNamesSql = BuildSqlList(TargetModuleNames);

            // The acm_modules join has no condition on the user, so each user/organisation/role
            // combination pairs with every matched module. For example, a user active in 2
            // organisations with 1 active role in each, and 3 matching modules, gives 2 × 1 × 3 =
            // 6 rows. DISTINCT collapses repeats caused by duplicate membership or role rows. NOT
            // EXISTS skips combinations already stored, so running Up again inserts nothing new.
            Execute.Sql($@"
            INSERT INTO {TableName} (
                organisation_id,
                user_id,
                acm_role_id,
                module_id,
                module_type_id,
                is_active,
                status,
                created_by,
                created_on,
                modified_by,
                modified_on
            )
            SELECT DISTINCT
                uo.organisation_id,
                u.id,
                uar.acm_role_id,
                am.id,
                {ModuleTypeZero},
                1,
                1,
                {SystemUserId},
                UTC_TIMESTAMP(),
                {SystemUserId},
                UTC_TIMESTAMP()
            FROM users u
            INNER JOIN user_organisation uo
                ON uo.user_id = u.id
               AND uo.status = 1
            INNER JOIN user_acm_role uar
                ON uar.user_id = u.id
               AND uar.org_id = uo.organisation_id
            INNER JOIN acm_roles ar
                ON ar.id = uar.acm_role_id
               AND ar.status = 1
            INNER JOIN acm_modules am
                ON am.status = 1
               AND am.name IN ({moduleNamesSql})
            WHERE u.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM {TableName} existing
                  WHERE existing.organisation_id = uo.organisation_id
                    AND existing.user_id = u.id
                    AND existing.acm_role_id = uar.acm_role_id
                    AND existing.module_id = am.id
                    AND existing.module_type_id = {ModuleTypeZero}
              );
        ");
        }

        public override void Down()
        {
            var moduleNamesSql = BuildSqlList(TargetModuleNames);

            // Deletes every type-0 row whose module name is in the list, including rows that Up
            // did not insert, because nothing marks which rows Up added.
            Execute.Sql($@"
            DELETE existing
            FROM {TableName} existing
            INNER JOIN acm_modules am
                ON am.id = existing.module_id
            WHERE existing.module_type_id = {ModuleTypeZero}
              AND am.name IN ({moduleNamesSql});
        ");
        }

        /// <summary>
        /// Quotes each value and doubles any single quote inside it. For example, {"FIR", "a'b"}
        /// becomes 'FIR', 'a''b'.
        /// </summary>
        private static string BuildSqlList(string[] values)
        {
            return string.Join(", ", values.Select(value => "'" + value.Replace("'", "''") + "'"));
        }
    }
}
