/*
 * Creates the MySQL schema for employee medical records: three lookup tables (exam types,
 * statuses, results), the central medical_records table, and the tables that hang off a record
 * (checks, history notes, follow-up links, task links, reminders and per-reminder status rows),
 * plus a pivot from exam types to sites and companies. Up builds parents before children so each
 * foreign key has an existing target, and every table gets its indexes before its foreign keys.
 * Down removes everything in reverse dependency order. Several columns use raw MySQL types through
 * AsCustom, so the migration is tied to MySQL.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_16
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending version order and records each applied version,
    /// so this number fixes where the migration sits in that sequence; changing it after it has run
    /// makes the runner treat it as a new, unapplied migration.
    /// </summary>
    [Migration(20250609130000)]
    public class _20250609130000_CreateEmployeeMedicalTables : Migration
    {
        /// <summary>
        /// Statements run in the order written, and that order is load-bearing: the three lookup
        /// tables come before medical_records because its foreign keys point at them,
        /// medical_records comes before every table that references it, and medical_reminders comes
        /// before medical_reminder_status. The organisations, incident_locations, users,
        /// ptw_companies and tasks tables must already exist when this runs, or the matching
        /// foreign key steps fail.
        /// </summary>
        public override void Up()
        {
            // Medical Exam Types table
            Create.Table("medical_exam_types")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("name").AsString(255).NotNullable()
                .WithColumn("short_code").AsString(20).Nullable()
                .WithColumn("configuration").AsCustom("LONGTEXT").Nullable() // Numbered checkbox setup - JSON
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable(); // 1=Active, 2=Inactive, 3=Deleted

            // Each index is created before the foreign key on the same column so MySQL reuses it
            // for the constraint instead of building its own. Index names such as
            // idx_organisation_id repeat across tables, which MySQL allows because index names are
            // scoped to one table; Down therefore always names the table as well.
            Create.Index("idx_organisation_id").OnTable("medical_exam_types").OnColumn("organisation_id");
            // A plain, non-unique index, so the table accepts two exam types with the same name,
            // even within one organisation.
            Create.Index("idx_name").OnTable("medical_exam_types").OnColumn("name");
            Create.Index("idx_status").OnTable("medical_exam_types").OnColumn("status");

            // No delete rule is set, so MySQL's default applies: deleting an organisation that
            // still has exam types is rejected rather than cascading.
            Create.ForeignKey("medical_exam_types_organisation_id_foreign")
                .FromTable("medical_exam_types").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // Medical Statuses table
            Create.Table("medical_statuses")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("name").AsString(100).NotNullable()
                .WithColumn("past_tense_name").AsString(100).NotNullable()
                .WithColumn("status_description").AsString(200).Nullable()
                .WithColumn("position").AsInt32().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable(); // 1=Active, 2=Inactive, 3=Deleted

            // Unlike the other lookup tables, organisation_id is nullable here, so a status row
            // may belong to no organisation.
            Create.Index("idx_organisation_id").OnTable("medical_statuses").OnColumn("organisation_id");
            Create.Index("idx_name").OnTable("medical_statuses").OnColumn("name");
            Create.Index("idx_position").OnTable("medical_statuses").OnColumn("position");
            Create.Index("idx_status").OnTable("medical_statuses").OnColumn("status");

            // A NULL organisation_id passes this foreign key check, so only non-null values must
            // match an existing organisation.
            Create.ForeignKey("medical_statuses_organisation_id_foreign")
                .FromTable("medical_statuses").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // Medical Results table
            Create.Table("medical_results")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("name").AsString(100).NotNullable()
                .WithColumn("description").AsCustom("TEXT").Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable(); // 1=Active, 2=Inactive, 3=Deleted

            // Same index layout as the exam types table, minus nothing; name is again non-unique.
            Create.Index("idx_organisation_id").OnTable("medical_results").OnColumn("organisation_id");
            Create.Index("idx_name").OnTable("medical_results").OnColumn("name");
            Create.Index("idx_status").OnTable("medical_results").OnColumn("status");

            Create.ForeignKey("medical_results_organisation_id_foreign")
                .FromTable("medical_results").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // Medical Records table (core employee medical records)
            Create.Table("medical_records")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("uid").AsString(100).Nullable() // External reference ID
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable() // Medical locations within organization
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable() // The user who received the records
                .WithColumn("medical_type_id").AsInt32().NotNullable() // Medical exam type (e.g., Health Surveillance)
                .WithColumn("tests_to_be_done").AsCustom("TEXT").Nullable() // Tests to be performed (defined by exam type)
                .WithColumn("done_date").AsDateTime().Nullable()
                .WithColumn("company_id").AsCustom("INT UNSIGNED").Nullable() // The user's employing company
                .WithColumn("status_id").AsInt32().NotNullable() // Medical status (e.g., Fit for work)
                .WithColumn("result_id").AsInt32().Nullable() // Medical result (e.g., Normal findings)
                .WithColumn("medication_advised").AsCustom("LONGTEXT").Nullable()
                .WithColumn("vaccination_given").AsCustom("TEXT").Nullable()
                .WithColumn("details").AsCustom("LONGTEXT").Nullable()
                .WithColumn("next_review_date").AsDateTime().Nullable()
                .WithColumn("employee_consent_mode").AsCustom("ENUM('Email', 'WhatsApp')").Nullable() // How employee should be contacted
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable(); // 1=Active, 2=Inactive, 3=Deleted

            // One index per foreign key column, seven in all, each created before its constraint
            // below so MySQL uses it instead of adding a separate one.
            Create.Index("idx_organisation_id").OnTable("medical_records").OnColumn("organisation_id");
            Create.Index("idx_site_id").OnTable("medical_records").OnColumn("site_id");
            Create.Index("idx_user_id").OnTable("medical_records").OnColumn("user_id");
            Create.Index("idx_company_id").OnTable("medical_records").OnColumn("company_id");
            Create.Index("idx_status_id").OnTable("medical_records").OnColumn("status_id");
            Create.Index("idx_medical_type_id").OnTable("medical_records").OnColumn("medical_type_id");
            Create.Index("idx_result_id").OnTable("medical_records").OnColumn("result_id");

            // MySQL rejects a foreign key whose column type or signedness differs from the
            // referenced column, so changing the type of any of these columns without its target
            // makes the matching step fail.
            Create.ForeignKey("medical_records_organisation_id_foreign")
                .FromTable("medical_records").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // site_id is not null and must match a row in incident_locations.
            Create.ForeignKey("medical_records_site_id_foreign")
                .FromTable("medical_records").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            Create.ForeignKey("medical_records_user_id_foreign")
                .FromTable("medical_records").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            // company_id is nullable, so a record without a company passes this check; a non-null
            // value must exist in ptw_companies.
            Create.ForeignKey("medical_records_company_id_foreign")
                .FromTable("medical_records").ForeignColumn("company_id")
                .ToTable("ptw_companies").PrimaryColumn("id");

            // status_id is a signed INT because medical_statuses.id above is AsInt32, while
            // medical_records.id is INT UNSIGNED; the two id types differ, so child columns must
            // copy whichever type their target uses.
            Create.ForeignKey("medical_records_status_id_foreign")
                .FromTable("medical_records").ForeignColumn("status_id")
                .ToTable("medical_statuses").PrimaryColumn("id");

            // Same signed INT pairing as status_id, here against medical_exam_types.id.
            Create.ForeignKey("medical_records_medical_type_id_foreign")
                .FromTable("medical_records").ForeignColumn("medical_type_id")
                .ToTable("medical_exam_types").PrimaryColumn("id");

            // result_id is nullable, so a record can exist before any result is chosen; when set,
            // it must name an existing medical_results row.
            Create.ForeignKey("medical_records_result_id_foreign")
                .FromTable("medical_records").ForeignColumn("result_id")
                .ToTable("medical_results").PrimaryColumn("id");

            // Medical Checks table (individual test results from numbered checkbox system)
            Create.Table("medical_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("medical_record_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable() // JSON array of test results
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable();

            // created_by and modified_by are indexed but have no foreign key anywhere in this
            // migration, so the database accepts any number in them.
            Create.Index("idx_medical_record_id").OnTable("medical_checks").OnColumn("medical_record_id");
            Create.Index("idx_created_by").OnTable("medical_checks").OnColumn("created_by");
            Create.Index("idx_modified_by").OnTable("medical_checks").OnColumn("modified_by");
            Create.Index("idx_status").OnTable("medical_checks").OnColumn("status");

            // medical_record_id is INT UNSIGNED to match medical_records.id. With no delete rule,
            // a medical record that still has check rows cannot be deleted.
            Create.ForeignKey("medical_checks_medical_record_id_foreign")
                .FromTable("medical_checks").ForeignColumn("medical_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // Medical History table (notes and comments on medical records)
            Create.Table("medical_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("medical_record_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("comments").AsCustom("TEXT").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable();

            // Same index set as medical_checks, with the same unreferenced created_by and
            // modified_by columns.
            Create.Index("idx_medical_record_id").OnTable("medical_history").OnColumn("medical_record_id");
            Create.Index("idx_created_by").OnTable("medical_history").OnColumn("created_by");
            Create.Index("idx_modified_by").OnTable("medical_history").OnColumn("modified_by");
            Create.Index("idx_status").OnTable("medical_history").OnColumn("status");

            // Blocks deletion of a medical record while history rows still point at it, as with
            // the other child tables.
            Create.ForeignKey("medical_history_medical_record_id_foreign")
                .FromTable("medical_history").ForeignColumn("medical_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // Medical Exam Type Sites pivot table
            Create.Table("medical_exam_type_sites")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("medical_type_id").AsInt32().NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("company_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable();

            // No unique index spans medical_type_id, site_id and company_id, so the schema itself
            // accepts the same combination more than once. company_id is not null here, unlike in
            // medical_records.
            Create.Index("idx_medical_type_id").OnTable("medical_exam_type_sites").OnColumn("medical_type_id");
            Create.Index("idx_site_id").OnTable("medical_exam_type_sites").OnColumn("site_id");
            Create.Index("idx_company_id").OnTable("medical_exam_type_sites").OnColumn("company_id");
            Create.Index("idx_created_by").OnTable("medical_exam_type_sites").OnColumn("created_by");
            Create.Index("idx_modified_by").OnTable("medical_exam_type_sites").OnColumn("modified_by");
            Create.Index("idx_status").OnTable("medical_exam_type_sites").OnColumn("status");

            // medical_type_id is a signed INT to match medical_exam_types.id.
            Create.ForeignKey("fk_medical_exam_type_sites_medical_type_id")
                .FromTable("medical_exam_type_sites").ForeignColumn("medical_type_id")
                .ToTable("medical_exam_types").PrimaryColumn("id");

            // site_id and company_id below are INT UNSIGNED and point at the same tables as the
            // matching columns in medical_records.
            Create.ForeignKey("fk_medical_exam_type_sites_site_id")
                .FromTable("medical_exam_type_sites").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            Create.ForeignKey("fk_medical_exam_type_sites_company_id")
                .FromTable("medical_exam_type_sites").ForeignColumn("company_id")
                .ToTable("ptw_companies").PrimaryColumn("id");

            // Medical Follow-ups table (links follow-up medical records to original ones)
            Create.Table("medical_followups")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("medical_record_id").AsCustom("INT UNSIGNED").NotNullable() // The original medical record ID
                .WithColumn("follow_up_record_id").AsCustom("INT UNSIGNED").NotNullable() // The follow-up medical record ID
                .WithColumn("followup_reason").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable();

            // Both sides of the link are indexed so lookups work from either the earlier or the
            // later record.
            Create.Index("idx_medical_record_id").OnTable("medical_followups").OnColumn("medical_record_id");
            Create.Index("idx_follow_up_record_id").OnTable("medical_followups").OnColumn("follow_up_record_id");

            // Neither this key nor the next stops a row from naming the same record on both sides,
            // and there is no unique index on the pair.
            Create.ForeignKey("fk_medical_followups_medical_record_id")
                .FromTable("medical_followups").ForeignColumn("medical_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // Second foreign key into medical_records from one table; a record appearing on either
            // side of a link cannot be deleted while the link row exists.
            Create.ForeignKey("fk_medical_followups_follow_up_record_id")
                .FromTable("medical_followups").ForeignColumn("follow_up_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // Medical Tasks table (many-to-many pivot between medical records and tasks)
            Create.Table("medical_tasks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("medical_record_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("task_id").AsInt32().NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1).NotNullable();

            // No unique index on medical_record_id plus task_id, so the same record and task can
            // be linked by more than one row.
            Create.Index("idx_medical_record_id").OnTable("medical_tasks").OnColumn("medical_record_id");
            Create.Index("idx_task_id").OnTable("medical_tasks").OnColumn("task_id");
            Create.Index("idx_status").OnTable("medical_tasks").OnColumn("status");

            // With no delete rule, neither a linked medical record nor a linked task can be
            // deleted while a link row remains.
            Create.ForeignKey("fk_medical_tasks_medical_record_id")
                .FromTable("medical_tasks").ForeignColumn("medical_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // task_id is a signed INT; MySQL requires it to match the type of tasks.id or this
            // step fails.
            Create.ForeignKey("fk_medical_tasks_task_id")
                .FromTable("medical_tasks").ForeignColumn("task_id")
                .ToTable("tasks").PrimaryColumn("id");

            // Medical Reminders table (can be single or recurring reminders for medical assessments)
            Create.Table("medical_reminders")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("medical_record_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable() // The user who received medical exam, need to remind them to book an assessment
                .WithColumn("days").AsInt32().Nullable() // Days until next assessment is due
                .WithColumn("hours").AsInt32().Nullable() // Hours until next assessment is due
                .WithColumn("minutes").AsInt32().Nullable() // Minutes until next assessment is due
                .WithColumn("notification").AsCustom("TINYINT").WithDefaultValue(0) // Notification reminder settings
                .WithColumn("email").AsCustom("TINYINT").WithDefaultValue(0) // Email reminder settings
                .WithColumn("whatsapp").AsCustom("TINYINT").WithDefaultValue(0) // WhatsApp reminder settings
                .WithColumn("reminder_time").AsCustom("TINYINT(3) UNSIGNED").Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").WithDefaultValue(1) // 1=Active, 2=Inactive, 3=Deleted
                .WithColumn("parent_uid").AsString(100).Nullable();

            // Indexes cover the three foreign key columns plus status; none covers the reminder
            // timing columns.
            Create.Index("idx_organisation_id").OnTable("medical_reminders").OnColumn("organisation_id");
            Create.Index("idx_medical_record_id").OnTable("medical_reminders").OnColumn("medical_record_id");
            Create.Index("idx_user_id").OnTable("medical_reminders").OnColumn("user_id");
            Create.Index("idx_status").OnTable("medical_reminders").OnColumn("status");

            // organisation_id and user_id are stored here as well as on the referenced medical
            // record, and nothing in the schema forces them to agree with that record.
            Create.ForeignKey("fk_medical_reminders_organisation_id")
                .FromTable("medical_reminders").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // Each reminder row needs an existing medical record; a record with reminders cannot
            // be deleted while they exist.
            Create.ForeignKey("fk_medical_reminders_medical_record_id")
                .FromTable("medical_reminders").ForeignColumn("medical_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // The user must exist in users.
            Create.ForeignKey("fk_medical_reminders_user_id")
                .FromTable("medical_reminders").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");

            // Medical Reminder Status table (tracks status of each individual reminder)
            Create.Table("medical_reminder_status")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("medical_reminder_id").AsInt32().NotNullable()
                .WithColumn("medical_record_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable() // The user who needs to be reminded
                .WithColumn("reminder_status").AsCustom("TINYINT").Nullable() // 1=Inactive, 2=Active, 3=Triggered, 4=Completed
                .WithColumn("reminder_date").AsDateTime().Nullable() // Which specific date in the assessment period
                .WithColumn("triggered_on").AsDateTime().Nullable()
                .WithColumn("completed_on").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().Nullable();

            // reminder_status has no default, unlike the status columns elsewhere, so a row
            // inserted without it stores NULL.
            Create.Index("idx_organisation_id").OnTable("medical_reminder_status").OnColumn("organisation_id");
            Create.Index("idx_medical_reminder_id").OnTable("medical_reminder_status").OnColumn("medical_reminder_id");
            Create.Index("idx_medical_record_id").OnTable("medical_reminder_status").OnColumn("medical_record_id");
            Create.Index("idx_user_id").OnTable("medical_reminder_status").OnColumn("user_id");
            Create.Index("idx_reminder_status").OnTable("medical_reminder_status").OnColumn("reminder_status");

            // organisation_id, medical_record_id and user_id repeat values reachable through the
            // parent reminder; the schema enforces only that each exists, not that they match that
            // reminder.
            Create.ForeignKey("fk_reminder_status_organisation_id")
                .FromTable("medical_reminder_status").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // medical_reminder_id is a signed INT to match medical_reminders.id, while
            // medical_record_id beside it is INT UNSIGNED to match medical_records.id.
            Create.ForeignKey("fk_reminder_status_medical_reminder_id")
                .FromTable("medical_reminder_status").ForeignColumn("medical_reminder_id")
                .ToTable("medical_reminders").PrimaryColumn("id");

            // Ties each status row to a medical record independently of its reminder.
            Create.ForeignKey("fk_reminder_status_medical_record_id")
                .FromTable("medical_reminder_status").ForeignColumn("medical_record_id")
                .ToTable("medical_records").PrimaryColumn("id");

            // The last statement of Up; nothing references medical_reminder_status, so it is also
            // the first of the reminder pair removed in Down.
            Create.ForeignKey("fk_reminder_status_user_id")
                .FromTable("medical_reminder_status").ForeignColumn("user_id")
                .ToTable("users").PrimaryColumn("id");
        }

        /// <summary>
        /// Within each table, foreign keys are dropped before indexes. MySQL refuses to drop an
        /// index that a foreign key still needs, so reversing that order makes Down fail. For the
        /// same reason a table goes only after the tables whose keys reference it: medical_records
        /// after its child tables, and the three lookup tables last.
        /// </summary>
        public override void Down()
        {
            // medical_checks references only medical_records, so it can go first; its constraint
            // is removed before idx_medical_record_id, which that constraint uses.
            Delete.ForeignKey("medical_checks_medical_record_id_foreign").OnTable("medical_checks");
            Delete.Index("idx_medical_record_id").OnTable("medical_checks");
            Delete.Index("idx_created_by").OnTable("medical_checks");
            Delete.Index("idx_modified_by").OnTable("medical_checks");
            Delete.Index("idx_status").OnTable("medical_checks");
            Delete.Table("medical_checks");

            // Same pattern as medical_checks: one foreign key, then its four indexes, then the
            // table.
            Delete.ForeignKey("medical_history_medical_record_id_foreign").OnTable("medical_history");
            Delete.Index("idx_medical_record_id").OnTable("medical_history");
            Delete.Index("idx_created_by").OnTable("medical_history");
            Delete.Index("idx_modified_by").OnTable("medical_history");
            Delete.Index("idx_status").OnTable("medical_history");
            Delete.Table("medical_history");

            // All three keys are removed before any index; this table must go before
            // medical_exam_types, which its first key references.
            Delete.ForeignKey("fk_medical_exam_type_sites_medical_type_id").OnTable("medical_exam_type_sites");
            Delete.ForeignKey("fk_medical_exam_type_sites_site_id").OnTable("medical_exam_type_sites");
            Delete.ForeignKey("fk_medical_exam_type_sites_company_id").OnTable("medical_exam_type_sites");
            Delete.Index("idx_medical_type_id").OnTable("medical_exam_type_sites");
            Delete.Index("idx_site_id").OnTable("medical_exam_type_sites");
            Delete.Index("idx_company_id").OnTable("medical_exam_type_sites");
            Delete.Index("idx_created_by").OnTable("medical_exam_type_sites");
            Delete.Index("idx_modified_by").OnTable("medical_exam_type_sites");
            Delete.Index("idx_status").OnTable("medical_exam_type_sites");
            Delete.Table("medical_exam_type_sites");

            // Both keys into medical_records are removed before their indexes; either left in
            // place would block the later drop of medical_records.
            Delete.ForeignKey("fk_medical_followups_medical_record_id").OnTable("medical_followups");
            Delete.ForeignKey("fk_medical_followups_follow_up_record_id").OnTable("medical_followups");
            Delete.Index("idx_medical_record_id").OnTable("medical_followups");
            Delete.Index("idx_follow_up_record_id").OnTable("medical_followups");
            Delete.Table("medical_followups");

            // The task key is removed here too, which leaves the tasks table untouched by this
            // Down.
            Delete.ForeignKey("fk_medical_tasks_medical_record_id").OnTable("medical_tasks");
            Delete.ForeignKey("fk_medical_tasks_task_id").OnTable("medical_tasks");
            Delete.Index("idx_medical_record_id").OnTable("medical_tasks");
            Delete.Index("idx_task_id").OnTable("medical_tasks");
            Delete.Index("idx_status").OnTable("medical_tasks");
            Delete.Table("medical_tasks");

            // Must run before medical_reminders is dropped, because
            // fk_reminder_status_medical_reminder_id points at that table.
            Delete.ForeignKey("fk_reminder_status_organisation_id").OnTable("medical_reminder_status");
            Delete.ForeignKey("fk_reminder_status_medical_reminder_id").OnTable("medical_reminder_status");
            Delete.ForeignKey("fk_reminder_status_medical_record_id").OnTable("medical_reminder_status");
            Delete.ForeignKey("fk_reminder_status_user_id").OnTable("medical_reminder_status");
            Delete.Index("idx_organisation_id").OnTable("medical_reminder_status");
            Delete.Index("idx_medical_reminder_id").OnTable("medical_reminder_status");
            Delete.Index("idx_medical_record_id").OnTable("medical_reminder_status");
            Delete.Index("idx_user_id").OnTable("medical_reminder_status");
            Delete.Index("idx_reminder_status").OnTable("medical_reminder_status");
            Delete.Table("medical_reminder_status");

            // By this point nothing references medical_reminders any more, so the table can be
            // dropped once its own three keys and four indexes are gone.
            Delete.ForeignKey("fk_medical_reminders_organisation_id").OnTable("medical_reminders");
            Delete.ForeignKey("fk_medical_reminders_medical_record_id").OnTable("medical_reminders");
            Delete.ForeignKey("fk_medical_reminders_user_id").OnTable("medical_reminders");
            Delete.Index("idx_organisation_id").OnTable("medical_reminders");
            Delete.Index("idx_medical_record_id").OnTable("medical_reminders");
            Delete.Index("idx_user_id").OnTable("medical_reminders");
            Delete.Index("idx_status").OnTable("medical_reminders");
            Delete.Table("medical_reminders");

            // All six tables that reference medical_records are already dropped; its seven
            // outgoing keys are removed next so that the lookup tables below are no longer
            // referenced.
            Delete.ForeignKey("medical_records_result_id_foreign").OnTable("medical_records");
            Delete.ForeignKey("medical_records_medical_type_id_foreign").OnTable("medical_records");
            Delete.ForeignKey("medical_records_status_id_foreign").OnTable("medical_records");
            Delete.ForeignKey("medical_records_company_id_foreign").OnTable("medical_records");
            Delete.ForeignKey("medical_records_user_id_foreign").OnTable("medical_records");
            Delete.ForeignKey("medical_records_site_id_foreign").OnTable("medical_records");
            Delete.ForeignKey("medical_records_organisation_id_foreign").OnTable("medical_records");
            Delete.Index("idx_organisation_id").OnTable("medical_records");
            Delete.Index("idx_site_id").OnTable("medical_records");
            Delete.Index("idx_user_id").OnTable("medical_records");
            Delete.Index("idx_company_id").OnTable("medical_records");
            Delete.Index("idx_status_id").OnTable("medical_records");
            Delete.Index("idx_medical_type_id").OnTable("medical_records");
            Delete.Index("idx_result_id").OnTable("medical_records");
            Delete.Table("medical_records");

            // medical_exam_types is only safe to drop now that both medical_records and
            // medical_exam_type_sites are gone.
            Delete.ForeignKey("medical_exam_types_organisation_id_foreign").OnTable("medical_exam_types");
            Delete.Index("idx_organisation_id").OnTable("medical_exam_types");
            Delete.Index("idx_name").OnTable("medical_exam_types");
            Delete.Index("idx_status").OnTable("medical_exam_types");
            Delete.Table("medical_exam_types");

            // medical_statuses was referenced only by medical_records, which is already dropped.
            Delete.ForeignKey("medical_statuses_organisation_id_foreign").OnTable("medical_statuses");
            Delete.Index("idx_organisation_id").OnTable("medical_statuses");
            Delete.Index("idx_name").OnTable("medical_statuses");
            Delete.Index("idx_position").OnTable("medical_statuses");
            Delete.Index("idx_status").OnTable("medical_statuses");
            Delete.Table("medical_statuses");

            // medical_results is the last table removed; only medical_records referenced it.
            Delete.ForeignKey("medical_results_organisation_id_foreign").OnTable("medical_results");
            Delete.Index("idx_organisation_id").OnTable("medical_results");
            Delete.Index("idx_name").OnTable("medical_results");
            Delete.Index("idx_status").OnTable("medical_results");
            Delete.Table("medical_results");
        }
    }
}
