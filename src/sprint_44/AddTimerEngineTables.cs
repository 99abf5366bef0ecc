/*
 * Creates the tables of a timer engine: rule configurations scoped to an organisation and source
 * module, the actions each rule runs, and a queue of scheduled action executions tied back to both
 * and to a source record. Up builds them parent first, because each later table holds foreign keys
 * to the earlier ones. Down removes every foreign key before dropping the tables in reverse order.
 * The queue carries a status and due time indexed together, a unique idempotency key, retry
 * counters and lock columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_44
{
    /// <summary>
    /// Version 260523110000 places this after the lower-numbered sprint 44 migrations. The
    /// organisations and acm_modules tables it references must already exist.
    /// </summary>
    [Migration(260523110000, TransactionBehavior.Default)]
    public class AddTimerEngineTables : Migration
    {
        /// <summary>
        /// These table names are used by Down and the drop helpers. Up's SQL spells the names out
        /// literally, so a rename has to be made in both places.
        /// </summary>
        private const string TimerQueueTable = "timer_queue";
        private const string TimerRuleActionsTable = "timer_rule_actions";
        private const string TimerRuleConfigsTable = "timer_rule_configs";

        public override void Up()
        {
            // The foreign keys fix this order: actions point at configs, and the queue points at
            // both. Creating them in any other order fails.
            CreateTimerRuleConfigsTable();
            CreateTimerRuleActionsTable();
            CreateTimerQueueTable();
        }

        /// <summary>
        /// idx_timer_rule_configs_lookup serves filters by its leftmost columns. For example, a
        /// query on organisation_id and source_module_id can use it, while one on site_id alone
        /// cannot. Unlike the admin tables, created_on has no default here, so every insert must
        /// supply it.
        /// </summary>
        private void CreateTimerRuleConfigsTable()
        {
            Execute.Sql(@"
            CREATE TABLE timer_rule_configs (
              id                   INT             NOT NULL AUTO_INCREMENT,
              organisation_id      INT UNSIGNED    NOT NULL,
              source_module_id     INT             NOT NULL,
              rule_name            VARCHAR(250)    NOT NULL,
              category_id          INT             NULL,
              site_id              INT             NULL,
              trigger_event        VARCHAR(100)    NOT NULL,
              date_source_type     VARCHAR(100)    NOT NULL,
              date_source_key      VARCHAR(250)    NULL,
              schedule_config_json LONGTEXT        NULL,
              condition_json       LONGTEXT        NULL,
              description          VARCHAR(1000)   NULL,
              status               TINYINT         NOT NULL DEFAULT 1,
              created_by           INT             NULL,
              modified_by          INT             NULL,
              created_on           DATETIME        NOT NULL,
              modified_on          DATETIME        NULL,
              PRIMARY KEY (id),
              INDEX idx_timer_rule_configs_lookup
                (organisation_id, source_module_id, category_id, site_id, status),
              CONSTRAINT FK_timer_rule_configs_org_id FOREIGN KEY (organisation_id)
                REFERENCES organisations (id),
              CONSTRAINT FK_timer_rule_configs_source_module_id FOREIGN KEY (source_module_id)
                REFERENCES acm_modules (id)
            );
        ");
        }

        /// <summary>
        /// action_sequence defaults to 1, so actions inserted without a sequence all share position
        /// 1. The (timer_rule_config_id, status) index suits fetching a rule's actions filtered by
        /// status.
        /// </summary>
        private void CreateTimerRuleActionsTable()
        {
            Execute.Sql(@"
            CREATE TABLE timer_rule_actions (
              id                   INT             NOT NULL AUTO_INCREMENT,
              timer_rule_config_id INT             NOT NULL,
              action_type          VARCHAR(100)    NOT NULL,
              action_sequence      INT             NOT NULL DEFAULT 1,
              action_config_json   LONGTEXT        NULL,
              status               TINYINT         NOT NULL DEFAULT 1,
              created_by           INT             NULL,
              modified_by          INT             NULL,
              created_on           DATETIME        NOT NULL,
              modified_on          DATETIME        NULL,
              PRIMARY KEY (id),
              INDEX idx_timer_rule_actions_config_status
                (timer_rule_config_id, status),
              CONSTRAINT FK_timer_rule_actions_config_id FOREIGN KEY (timer_rule_config_id)
                REFERENCES timer_rule_configs (id)
            );
        ");
        }

        /// <summary>
        /// The unique idempotency_key index makes a second insert with an existing key fail. At up
        /// to four bytes per utf8mb4 character, 191 characters take 764 bytes, within InnoDB's
        /// 767-byte key limit for older row formats. idx_timer_queue_status_due fits lookups by
        /// queue_status bounded by scheduled_at_utc. retry_count starts at 0 and max_retry_count at
        /// 3 unless an insert sets them.
        /// </summary>
        private void CreateTimerQueueTable()
        {
            Execute.Sql(@"
                         CREATE TABLE timer_queue (
                  id                    INT           NOT NULL AUTO_INCREMENT,
                  organisation_id       INT UNSIGNED  NOT NULL,
                  source_module_id      INT           NOT NULL,
                  timer_rule_config_id  INT           NOT NULL,
                  timer_rule_action_id  INT           NOT NULL,
                  source_record_id      INT           NOT NULL,
                  source_record_uid     VARCHAR(250)  NULL,
                  source_status_id      INT           NULL,
                  valid_while_status_id INT           NULL,
                  scheduled_at_utc      DATETIME      NOT NULL,
                  timezone              VARCHAR(100)  NULL,
                  action_type           VARCHAR(100)  NOT NULL,
                  queue_status          VARCHAR(50)   NOT NULL,
                  payload_json          LONGTEXT      NULL,
                  idempotency_key       VARCHAR(191)  NOT NULL,
                  retry_count           INT           NOT NULL DEFAULT 0,
                  max_retry_count       INT           NOT NULL DEFAULT 3,
                  locked_by             VARCHAR(250)  NULL,
                  locked_on             DATETIME      NULL,
                  last_error            TEXT          NULL,
                  created_by            INT           NULL,
                  modified_by           INT           NULL,
                  created_on            DATETIME      NOT NULL,
                  modified_on           DATETIME      NULL,

                  PRIMARY KEY (id),

                  UNIQUE INDEX uq_timer_queue_idempotency_key (idempotency_key),
                  INDEX idx_timer_queue_status_due (queue_status, scheduled_at_utc),
                  INDEX idx_timer_queue_source_record
                    (organisation_id, source_module_id, source_record_id),

                  CONSTRAINT FK_timer_queue_org_id
                    FOREIGN KEY (organisation_id) REFERENCES organisations (id),

                  CONSTRAINT FK_timer_queue_source_module_id
                    FOREIGN KEY (source_module_id) REFERENCES acm_modules (id),

                  CONSTRAINT FK_timer_queue_rule_config_id
                    FOREIGN KEY (timer_rule_config_id) REFERENCES timer_rule_configs (id),

                  CONSTRAINT FK_timer_queue_rule_action_id
                    FOREIGN KEY (timer_rule_action_id) REFERENCES timer_rule_actions (id)
                );
        ");
        }

        /// <summary>
        /// Foreign keys are dropped first, then the tables in the order queue, actions, configs.
        /// Unlike DropTable, DropForeignKey has no IF EXISTS, so Down stops with an error if any
        /// named key or table is already missing.
        /// </summary>
        public override void Down()
        {
            DropForeignKey(TimerQueueTable, "FK_timer_queue_org_id");
            DropForeignKey(TimerQueueTable, "FK_timer_queue_source_module_id");
            DropForeignKey(TimerQueueTable, "FK_timer_queue_rule_config_id");
            DropForeignKey(TimerQueueTable, "FK_timer_queue_rule_action_id");
            DropForeignKey(TimerRuleActionsTable, "FK_timer_rule_actions_config_id");
            DropForeignKey(TimerRuleConfigsTable, "FK_timer_rule_configs_org_id");
            DropForeignKey(TimerRuleConfigsTable, "FK_timer_rule_configs_source_module_id");

            DropTable(TimerQueueTable);
            DropTable(TimerRuleActionsTable);
            DropTable(TimerRuleConfigsTable);
        }

        /// <summary>
        /// Builds the statement by inserting both names unquoted; Down passes only fixed names.
        /// </summary>
        private void DropForeignKey(string tableName, string foreignKeyName)
        {
            Execute.Sql($@"ALTER TABLE {tableName} DROP FOREIGN KEY {foreignKeyName};");
        }

        private void DropTable(string tableName)
        {
            Execute.Sql("DROP TABLE IF EXISTS " + tableName + ";");
        }
    }
}
