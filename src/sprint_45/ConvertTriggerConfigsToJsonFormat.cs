using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    /// <summary>
    /// Converts existing org_module_trigger_configs rows from the legacy plain-text
    /// flat format to the JSON format consumed by ConfigTriggerValidator.
    /// 
    /// Condition rows:
    ///   Plain text  : condition_check_id stores the checkId directly
    ///                 (e.g. "deadline_days"), condition_section_id / condition_operator /
    ///                 condition_value may be populated.
    ///   JSON format : condition_check_id = '[{"sectionId":7,"checkId":"deadline_days",
    ///                 "operator":">=","value":"0","connector":""}]'
    /// 
    /// Status transition rows:
    ///   Flat format : trigger_from_status_id = '1' (single status, no array brackets)
    ///   JSON format : trigger_from_status_id = '[{"from":[1],"to":[2]}]'
    /// </summary>
    [Migration(260528100000)]
    public class ConvertTriggerConfigsToJsonFormat : Migration
    {
        /// <summary>
        /// Every WHERE skips values that already start with '[', so running this again leaves
        /// converted rows as they are.
        /// </summary>
        public override void Up()
        {
            // Returns without doing anything on databases that lack the table, instead of failing.
            if (!Schema.Table("org_module_trigger_configs").Exists())
                return;

            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // ----------------------------------------------------------------
            // 1. Convert plain-text condition rows to JSON condition arrays
            //    Only affects rows where condition_check_id is NOT already JSON
            //    (does not start with '[')
            // ----------------------------------------------------------------
            Execute.Sql(@"
            UPDATE org_module_trigger_configs
            SET
                condition_check_id = CONCAT(
                    '[{""sectionId"":',
                    IFNULL(condition_section_id, 'null'),
                    ',""checkId"":""',
                    REPLACE(REPLACE(IFNULL(condition_check_id, ''), '\\', '\\\\'), '""', '\\""'),
                    '"",""operator"":""',
                    REPLACE(REPLACE(IFNULL(condition_operator, ''), '\\', '\\\\'), '""', '\\""'),
                    '"",""value"":""',
                    REPLACE(REPLACE(IFNULL(condition_value, ''), '\\', '\\\\'), '""', '\\""'),
                    '"",""connector"":""""}]'
                ),
                condition_section_id = NULL,
                condition_operator   = NULL,
                condition_value      = NULL
            WHERE condition_check_id IS NOT NULL
              AND condition_check_id != ''
              AND LEFT(TRIM(condition_check_id), 1) != '[';
        ");

            // ----------------------------------------------------------------
            // 2. Convert flat scalar status rows to JSON array transitions
            //    '1' → '[{"from":[1],"to":[]}]'
            //    If only from is set: to defaults to []
            // ----------------------------------------------------------------
            Execute.Sql(@"
            UPDATE org_module_trigger_configs
            SET
                trigger_from_status_id = CONCAT(
                    '[{""from"":',
                    CASE
                        WHEN trigger_from_status_id IS NULL OR TRIM(trigger_from_status_id) = ''
                            THEN '[]'
                        ELSE CONCAT('[', trigger_from_status_id, ']')
                    END,
                    ',""to"":',
                    CASE
                        WHEN trigger_to_status_id IS NULL OR TRIM(trigger_to_status_id) = ''
                            THEN '[]'
                        ELSE CONCAT('[', trigger_to_status_id, ']')
                    END,
                    '}]'
                ),
                trigger_to_status_id = NULL
            WHERE (trigger_from_status_id IS NOT NULL AND TRIM(trigger_from_status_id) != '' 
                AND LEFT(TRIM(trigger_from_status_id), 1) != '[')
               OR (trigger_to_status_id   IS NOT NULL AND TRIM(trigger_to_status_id)   != '' 
                AND LEFT(TRIM(trigger_to_status_id),   1) != '[');
        ");
        }

        /// <summary>
        /// Up overwrites the plain-text columns and nulls the separate fields, so the original
        /// values cannot be recovered and Down does nothing.
        /// </summary>
        public override void Down()
        {
            // Cannot reliably reverse JSON back to plain text
        }
    }
}
