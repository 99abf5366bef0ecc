/*
 * Creates the ten tables for safety kaizen requests in one FluentMigrator migration, and removes
 * them again on rollback. Up builds the request table first. It then builds the per-organisation
 * statuses, the tables that point at requests (approvers, checks, history, clarifications,
 * reminders and reminder status), and the categories with their site links. Each table gets its
 * indexes and then its foreign keys. The column types use raw MySQL types through AsCustom. Down
 * undoes Up in reverse order, so a table is only dropped after every table that references it is
 * gone.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_26
{
    /// <summary>
    /// Migration to create Safety Kaizen tables
    /// Includes main request, approvers, checks, categories, history, clarifications, site categories, organisation statuses, reminders, and reminder status tables
    /// </summary>
    [Migration(251010112503)]
    public class AddSafetyKaizenTables : Migration
    {
        /// <summary>
        /// Builds the tables in dependency order, because FluentMigrator runs each expression in
        /// the order it is declared. A foreign key can only be added once its target table exists.
        /// The organisations, users and incident_locations tables must already be there before this
        /// runs. Requests goes first because it declares no foreign keys itself and five later
        /// tables reference its id.
        /// </summary>
        public override void Up()
        {
            // 1. Create safety_kaizen_requests table
            Create.Table("safety_kaizen_requests")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("uid").AsString(100).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("location").AsString(100).Nullable()
                .WithColumn("department_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("initiated_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("safety_kaizen_status_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("due_date").AsDateTime().Nullable()
                .WithColumn("description").AsString(1000).Nullable();

            // Each index is created before any foreign key on the same column. MySQL needs an
            // index on a foreign key column and only adds one of its own when none exists, so the
            // constraint reuses these named indexes.
            Create.Index("idx_sks_requests_organisation_id").OnTable("safety_kaizen_requests").OnColumn("organisation_id").Ascending().WithOptions().NonClustered();
            // category_id is only indexed here. No constraint ties it to safety_kaizen_categories,
            // so the database accepts any integer in this column.
            Create.Index("idx_sks_requests_category_id").OnTable("safety_kaizen_requests").OnColumn("category_id").Ascending().WithOptions().NonClustered();
            // The uid index is not unique, so the database itself will store two requests with the
            // same uid. The index only speeds up lookups by uid.
            Create.Index("idx_sks_requests_uid").OnTable("safety_kaizen_requests").OnColumn("uid").Ascending().WithOptions().NonClustered();

            // 2. Create safety_kaizen_organisation_statuses table
            Create.Table("safety_kaizen_organisation_statuses")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("past_tense_name").AsString(100).NotNullable()
                .WithColumn("position").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Statuses are rows scoped to one organisation. The position column lets callers order
            // them, and past_tense_name stores a second wording of each status name.
            Create.Index("idx_sks_org_statuses_organisation_id").OnTable("safety_kaizen_organisation_statuses").OnColumn("organisation_id").Ascending().WithOptions().NonClustered();
            // MySQL requires a foreign key column and the column it references to share type and
            // signedness. For this constraint to be created, organisations.id must therefore be an
            // unsigned INT like organisation_id here.
            Create.ForeignKey("fk_sks_org_statuses_organisation").FromTable("safety_kaizen_organisation_statuses").ForeignColumn("organisation_id").ToTable("organisations").PrimaryColumn("id");

            // 3. Create safety_kaizen_approvers table
            Create.Table("safety_kaizen_approvers")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("safety_kaizen_id").AsInt32().NotNullable()
                .WithColumn("acm_role_id").AsInt32().Nullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("safety_kaizen_status_id").AsInt32().Nullable()
                .WithColumn("is_approved").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("action_date").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("sequence").AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn("level_of_approver").AsCustom("ENUM('LevelOne','LevelTwo')").NotNullable().WithDefaultValue("LevelOne");

            // Approver rows hang off a request. acm_role_id and user_id are both nullable, so a
            // row can name a role, a user, both or neither. sequence defaults to 0, and
            // level_of_approver accepts only LevelOne or LevelTwo, defaulting to LevelOne.
            Create.Index("idx_sks_approvers_safetykaizen_id").OnTable("safety_kaizen_approvers").OnColumn("safety_kaizen_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_approvers_user_id").OnTable("safety_kaizen_approvers").OnColumn("user_id").Ascending().WithOptions().NonClustered();
            // safety_kaizen_status_id is indexed even though it is nullable. A null value passes
            // the foreign key below without pointing at any status row.
            Create.Index("idx_sks_approvers_safetykaizen_status_id").OnTable("safety_kaizen_approvers").OnColumn("safety_kaizen_status_id").Ascending().WithOptions().NonClustered();
            // safety_kaizen_id is a signed Int32, matching the Int32 identity id of
            // safety_kaizen_requests. MySQL would refuse this constraint if the two types
            // differed.
            Create.ForeignKey("fk_sks_approvers_safetykaizen").FromTable("safety_kaizen_approvers").ForeignColumn("safety_kaizen_id").ToTable("safety_kaizen_requests").PrimaryColumn("id");
            // This constraint is why safety_kaizen_organisation_statuses is created before
            // approvers. It also means statuses cannot be dropped while this key exists.
            Create.ForeignKey("fk_sks_approvers_status").FromTable("safety_kaizen_approvers").ForeignColumn("safety_kaizen_status_id").ToTable("safety_kaizen_organisation_statuses").PrimaryColumn("id");

            // 4. Create safety_kaizen_checks table
            Create.Table("safety_kaizen_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("safety_kaizen_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // checks is LONGTEXT and not nullable, so each row stores one large text blob per
            // request. Nothing in the schema limits how many check rows one request may have.
            Create.Index("idx_sks_checks_safetykaizen_id").OnTable("safety_kaizen_checks").OnColumn("safety_kaizen_id").Ascending().WithOptions().NonClustered();
            Create.ForeignKey("fk_sks_checks_safetykaizen").FromTable("safety_kaizen_checks").ForeignColumn("safety_kaizen_id").ToTable("safety_kaizen_requests").PrimaryColumn("id");

            // 5. Create safety_kaizen_categories table
            Create.Table("safety_kaizen_categories")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("category_name").AsString(100).Nullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("configuration").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("short_code").AsString(20).Nullable();

            // Categories belong to an organisation and carry a required LONGTEXT configuration.
            // category_name and the 20-character short_code are both optional.
            Create.Index("idx_sks_categories_organisation_id").OnTable("safety_kaizen_categories").OnColumn("organisation_id").Ascending().WithOptions().NonClustered();
            // Categories must exist before safety_kaizen_site_categories, whose category_id points
            // here.
            Create.ForeignKey("fk_sks_categories_organisation").FromTable("safety_kaizen_categories").ForeignColumn("organisation_id").ToTable("organisations").PrimaryColumn("id");

            // 6. Create safety_kaizen_history table
            Create.Table("safety_kaizen_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("status_id").AsInt32().Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // entity_type defaults to 1 and is not constrained. Because of the key below,
            // entity_id must still name an existing request whatever entity_type holds.
            Create.Index("idx_sks_history_entity_id").OnTable("safety_kaizen_history").OnColumn("entity_id").Ascending().WithOptions().NonClustered();
            // A history row cannot be inserted for a request id that does not exist, and a request
            // cannot be deleted while history rows still refer to it.
            Create.ForeignKey("fk_sks_history_entity_safetykaizen").FromTable("safety_kaizen_history").ForeignColumn("entity_id").ToTable("safety_kaizen_requests").PrimaryColumn("id");

            // 7. Create safety_kaizen_clarifications table
            Create.Table("safety_kaizen_clarifications")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("safety_kaizen_id").AsInt32().NotNullable()
                .WithColumn("approver_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsInt32().NotNullable()
                .WithColumn("clarification").AsCustom("TEXT").NotNullable()
                .WithColumn("answer").AsCustom("TEXT").Nullable()
                .WithColumn("clarification_status").AsCustom("ENUM('Pending','Clarified')").NotNullable().WithDefaultValue("Pending")
                .WithColumn("clarified_by").AsInt32().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsInt32().NotNullable().WithDefaultValue(1);

            // Clarifications get indexes but no foreign keys. Their safety_kaizen_id and
            // approver_id values are not checked against the request or approver tables. user_id
            // here is a signed INT, unlike the unsigned user ids elsewhere. clarification_status
            // accepts only Pending or Clarified and starts at Pending. The answer and clarified_by
            // columns stay null until someone fills them in.
            Create.Index("idx_sks_clarifications_safetykaizen_id").OnTable("safety_kaizen_clarifications").OnColumn("safety_kaizen_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_clarifications_approver_id").OnTable("safety_kaizen_clarifications").OnColumn("approver_id").Ascending().WithOptions().NonClustered();

            // 8. Create safety_kaizen_site_categories table
            Create.Table("safety_kaizen_site_categories")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // A link table between categories and sites. Nothing makes the pair unique, so the
            // same category and site can be linked more than once.
            Create.Index("idx_sks_site_categories_category_id").OnTable("safety_kaizen_site_categories").OnColumn("category_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_site_categories_site_id").OnTable("safety_kaizen_site_categories").OnColumn("site_id").Ascending().WithOptions().NonClustered();
            Create.ForeignKey("fk_sks_site_categories_category").FromTable("safety_kaizen_site_categories").ForeignColumn("category_id").ToTable("safety_kaizen_categories").PrimaryColumn("id");
            // Sites are rows in incident_locations, so site_id is unsigned to match that table's
            // id for the constraint to be accepted.
            Create.ForeignKey("fk_sks_site_categories_site").FromTable("safety_kaizen_site_categories").ForeignColumn("site_id").ToTable("incident_locations").PrimaryColumn("id");

            // 9. Create safety_kaizen_reminders table
            Create.Table("safety_kaizen_reminders")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("safety_kaizen_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("days").AsInt32().NotNullable()
                .WithColumn("hours").AsInt32().NotNullable()
                .WithColumn("minutes").AsInt32().NotNullable()
                .WithColumn("notification").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("email").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("whatsapp").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("reminder_time").AsCustom("TINYINT UNSIGNED").NotNullable()
                .WithColumn("safety_kaizen_uid").AsString(100).NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Days, hours and minutes are three separate required integers, not one duration.
            // notification, email and whatsapp are independent flags that all default to false.
            // reminder_time is TINYINT UNSIGNED, so it holds 0 to 255. safety_kaizen_uid is a
            // required 100-character string, the same size as requests.uid, and is stored
            // alongside the numeric safety_kaizen_id.
            Create.Index("idx_sks_reminders_organisation_id").OnTable("safety_kaizen_reminders").OnColumn("organisation_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_reminders_safetykaizen_id").OnTable("safety_kaizen_reminders").OnColumn("safety_kaizen_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_reminders_user_id").OnTable("safety_kaizen_reminders").OnColumn("user_id").Ascending().WithOptions().NonClustered();
            // The three keys below tie each reminder to an existing organisation, request and
            // user. Those rows cannot be deleted while reminders point at them.
            Create.ForeignKey("fk_sks_reminders_organisation").FromTable("safety_kaizen_reminders").ForeignColumn("organisation_id").ToTable("organisations").PrimaryColumn("id");
            Create.ForeignKey("fk_sks_reminders_safetykaizen").FromTable("safety_kaizen_reminders").ForeignColumn("safety_kaizen_id").ToTable("safety_kaizen_requests").PrimaryColumn("id");
            Create.ForeignKey("fk_sks_reminders_user").FromTable("safety_kaizen_reminders").ForeignColumn("user_id").ToTable("users").PrimaryColumn("id");

            // 10. Create safety_kaizen_reminder_status table
            Create.Table("safety_kaizen_reminder_status")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("reminder_id").AsInt32().NotNullable()
                .WithColumn("safety_kaizen_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("reminder_status").AsCustom("TINYINT").NotNullable().WithDefaultValue(0)
                .WithColumn("reminder_trigger_date").AsDateTime().NotNullable()
                .WithColumn("triggered_on").AsDateTime().Nullable()
                .WithColumn("completed_on").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime);

            // One status row per reminder trigger. reminder_status starts at 0, and
            // reminder_trigger_date is required. triggered_on and completed_on stay null until
            // those events are written. Unlike the other tables, this one has no created_by,
            // modified_by or status column, and its modified_on is nullable.
            Create.Index("idx_sks_reminder_status_organisation_id").OnTable("safety_kaizen_reminder_status").OnColumn("organisation_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_reminder_status_reminder_id").OnTable("safety_kaizen_reminder_status").OnColumn("reminder_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_reminder_status_safetykaizen_id").OnTable("safety_kaizen_reminder_status").OnColumn("safety_kaizen_id").Ascending().WithOptions().NonClustered();
            Create.Index("idx_sks_reminder_status_user_id").OnTable("safety_kaizen_reminder_status").OnColumn("user_id").Ascending().WithOptions().NonClustered();
            Create.ForeignKey("fk_sks_reminder_status_organisation").FromTable("safety_kaizen_reminder_status").ForeignColumn("organisation_id").ToTable("organisations").PrimaryColumn("id");
            // This key is why safety_kaizen_reminders is created earlier in Up and dropped later
            // in Down.
            Create.ForeignKey("fk_sks_reminder_status_reminder").FromTable("safety_kaizen_reminder_status").ForeignColumn("reminder_id").ToTable("safety_kaizen_reminders").PrimaryColumn("id");
            Create.ForeignKey("fk_sks_reminder_status_safetykaizen").FromTable("safety_kaizen_reminder_status").ForeignColumn("safety_kaizen_id").ToTable("safety_kaizen_requests").PrimaryColumn("id");
            Create.ForeignKey("fk_sks_reminder_status_user").FromTable("safety_kaizen_reminder_status").ForeignColumn("user_id").ToTable("users").PrimaryColumn("id");
        }

        /// <summary>
        /// Reverses Up table by table, newest first. Within each table, foreign keys are dropped
        /// before indexes because MySQL refuses to drop an index that a foreign key still uses.
        /// Each table is dropped last, once nothing it owns remains.
        /// </summary>
        public override void Down()
        {
            // Reminder status goes first because it references reminders, requests, organisations
            // and users, and no other table references it.
            Delete.ForeignKey("fk_sks_reminder_status_user").OnTable("safety_kaizen_reminder_status");
            Delete.ForeignKey("fk_sks_reminder_status_safetykaizen").OnTable("safety_kaizen_reminder_status");
            Delete.ForeignKey("fk_sks_reminder_status_reminder").OnTable("safety_kaizen_reminder_status");
            Delete.ForeignKey("fk_sks_reminder_status_organisation").OnTable("safety_kaizen_reminder_status");
            Delete.Index("idx_sks_reminder_status_user_id").OnTable("safety_kaizen_reminder_status");
            Delete.Index("idx_sks_reminder_status_safetykaizen_id").OnTable("safety_kaizen_reminder_status");
            Delete.Index("idx_sks_reminder_status_reminder_id").OnTable("safety_kaizen_reminder_status");
            Delete.Index("idx_sks_reminder_status_organisation_id").OnTable("safety_kaizen_reminder_status");
            Delete.Table("safety_kaizen_reminder_status");

            // Reminders can only be dropped once fk_sks_reminder_status_reminder is gone, which
            // the block above ensures.
            Delete.ForeignKey("fk_sks_reminders_user").OnTable("safety_kaizen_reminders");
            Delete.ForeignKey("fk_sks_reminders_safetykaizen").OnTable("safety_kaizen_reminders");
            Delete.ForeignKey("fk_sks_reminders_organisation").OnTable("safety_kaizen_reminders");
            Delete.Index("idx_sks_reminders_user_id").OnTable("safety_kaizen_reminders");
            Delete.Index("idx_sks_reminders_safetykaizen_id").OnTable("safety_kaizen_reminders");
            Delete.Index("idx_sks_reminders_organisation_id").OnTable("safety_kaizen_reminders");
            Delete.Table("safety_kaizen_reminders");

            // Site categories are dropped before categories because their category_id key points
            // into that table.
            Delete.ForeignKey("fk_sks_site_categories_site").OnTable("safety_kaizen_site_categories");
            Delete.ForeignKey("fk_sks_site_categories_category").OnTable("safety_kaizen_site_categories");
            Delete.Index("idx_sks_site_categories_site_id").OnTable("safety_kaizen_site_categories");
            Delete.Index("idx_sks_site_categories_category_id").OnTable("safety_kaizen_site_categories");
            Delete.Table("safety_kaizen_site_categories");
            // Clarifications declared no foreign keys in Up, so only their two indexes are removed
            // before the table.
            Delete.Index("idx_sks_clarifications_approver_id").OnTable("safety_kaizen_clarifications");
            Delete.Index("idx_sks_clarifications_safetykaizen_id").OnTable("safety_kaizen_clarifications");
            Delete.Table("safety_kaizen_clarifications");

            // History's key into requests is dropped here. Requests themselves are not removed
            // until the end of Down.
            Delete.ForeignKey("fk_sks_history_entity_safetykaizen").OnTable("safety_kaizen_history");
            Delete.Index("idx_sks_history_entity_id").OnTable("safety_kaizen_history");
            Delete.Table("safety_kaizen_history");

            // Categories are safe to drop only after safety_kaizen_site_categories, the sole table
            // that referenced them.
            Delete.ForeignKey("fk_sks_categories_organisation").OnTable("safety_kaizen_categories");
            Delete.Index("idx_sks_categories_organisation_id").OnTable("safety_kaizen_categories");
            Delete.Table("safety_kaizen_categories");

            // Checks hold one key into requests, which is removed before its index for the same
            // MySQL reason as above.
            Delete.ForeignKey("fk_sks_checks_safetykaizen").OnTable("safety_kaizen_checks");
            Delete.Index("idx_sks_checks_safetykaizen_id").OnTable("safety_kaizen_checks");
            Delete.Table("safety_kaizen_checks");

            // Approvers reference both requests and organisation statuses, so they must go before
            // either of those tables.
            Delete.ForeignKey("fk_sks_approvers_status").OnTable("safety_kaizen_approvers");
            Delete.ForeignKey("fk_sks_approvers_safetykaizen").OnTable("safety_kaizen_approvers");
            Delete.Index("idx_sks_approvers_safetykaizen_status_id").OnTable("safety_kaizen_approvers");
            Delete.Index("idx_sks_approvers_safetykaizen_id").OnTable("safety_kaizen_approvers");
            Delete.Index("idx_sks_approvers_user_id").OnTable("safety_kaizen_approvers");
            Delete.Table("safety_kaizen_approvers");

            // Organisation statuses are removable now that fk_sks_approvers_status no longer
            // exists.
            Delete.ForeignKey("fk_sks_org_statuses_organisation").OnTable("safety_kaizen_organisation_statuses");
            Delete.Index("idx_sks_org_statuses_organisation_id").OnTable("safety_kaizen_organisation_statuses");
            Delete.Table("safety_kaizen_organisation_statuses");

            // Requests are dropped last because approvers, checks, history, reminders and reminder
            // status all referenced their id. Their three indexes carry no foreign keys, so they
            // can be removed directly.
            Delete.Index("idx_sks_requests_uid").OnTable("safety_kaizen_requests");
            Delete.Index("idx_sks_requests_category_id").OnTable("safety_kaizen_requests");
            Delete.Index("idx_sks_requests_organisation_id").OnTable("safety_kaizen_requests");
            Delete.Table("safety_kaizen_requests");
        }
    }
}
