/*
 * Adds the database schema for the Work Permit feature as a FluentMigrator migration. Up first
 * uses raw SQL to register two module names in acm_modules and one in organisation_modules. It
 * then builds twelve work_permit tables with the fluent Create.Table API. Down deletes those
 * module rows and drops the same twelve tables. The backtick quoting and the ENUM, LONGTEXT, TIME
 * and unsigned integer column types tie the schema to MySQL. Tables relate only through integer
 * columns such as work_permit_id and organisation_id; this migration declares no foreign keys and
 * no indexes beyond the identity primary keys.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number and records it
    /// once applied, so Up runs once per database and Down runs when rolling back past it; the
    /// number must stay unique among the migrations in the assembly.
    /// </summary>
    [Migration(250904091500)]
    public class AddWorkPermitTables : Migration
    {
        /// <summary>
        /// Each Execute.Sql and Create.Table call is queued as an expression and run in the order
        /// written when the migration is applied. Most tables carry created_by, created_on,
        /// modified_by and modified_on audit columns and a TINYINT status that defaults to 1. Enum
        /// columns accept only their listed values: clarification_status is 'Pending' or
        /// 'Clarified' and starts as 'Pending', and level_of_approver starts as 'LevelOne'. The
        /// reminder channel flags (notification, email, whatsapp) and is_approved start as false.
        /// </summary>
        public override void Up()
        {
            // Insert modules
            Execute.Sql(@"
            INSERT INTO `acm_modules` (`name`, `description`, `status`) 
            VALUES 
                ('Work Permit', 'Work Permit', 1),
                ('app-Work Permit', 'App Module for Work Permit', 1);
        ");

            // This marks the feature as optional (is_mandatory 0) and visible (is_visible 1) for
            // organisations. The row is identified only by the name text 'Work Permit', which is
            // the same string Down matches to delete it. The 'app-Work Permit' name inserted above
            // is not added here.
            Execute.Sql(@"
            INSERT INTO `organisation_modules` (`modules`, `is_mandatory`, `is_visible`) 
            VALUES 
                ('Work Permit', 0, 1);
        ");

            // Work Permits Table
            Create.Table("work_permits")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("uid").AsString(100).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("location").AsString(100).Nullable()
                .WithColumn("department_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("initiated_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("work_permit_status_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("due_date").AsDateTime().Nullable()
                .WithColumn("description").AsString(100).Nullable()
                .WithColumn("is_online").AsInt32().Nullable()
                .WithColumn("start_date").AsDateTime().Nullable()
                .WithColumn("end_date").AsDateTime().Nullable()
                .WithColumn("start_time").AsCustom("TIME").Nullable()
                .WithColumn("end_time").AsCustom("TIME").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("shift_id").AsInt32().Nullable();

            // Work Permit Categories Table
            Create.Table("work_permit_categories")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("category_name").AsString(100).Nullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("configuration").AsCustom("LONGTEXT").NotNullable()
            .WithColumn("created_on").AsDateTime().Nullable()
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_by").AsInt32().NotNullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
            .WithColumn("short_code").AsString(20).Nullable();

            // Work Permit Checks Table
            Create.Table("work_permit_checks")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit Clarifications Table
            Create.Table("work_permit_clarifications")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("approver_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsInt32().NotNullable()
                .WithColumn("clarification").AsString(int.MaxValue).NotNullable()
                .WithColumn("answer").AsString(int.MaxValue).Nullable()
                .WithColumn("clarification_status").AsCustom("ENUM('Pending','Clarified')").NotNullable().WithDefaultValue("Pending")
                .WithColumn("clarified_by").AsInt32().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit History Table
            Create.Table("work_permit_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("comments").AsString(int.MaxValue).NotNullable()
                .WithColumn("status_id").AsInt32().Nullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit Statuses Table
            Create.Table("work_permit_statuses")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("past_tense_name").AsString(100).NotNullable()
                .WithColumn("position").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit Reminder Status Table
            Create.Table("work_permit_reminder_status")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("reminder_id").AsInt32().NotNullable()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("reminder_status").AsByte().NotNullable().WithDefaultValue(0)
                .WithColumn("reminder_trigger_date").AsDateTime().NotNullable()
                .WithColumn("triggered_on").AsDateTime().Nullable()
                .WithColumn("completed_on").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable();

            // Work Permit Reminders Table
            Create.Table("work_permit_reminders")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("work_permit_id").AsInt32().NotNullable()
                .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("days").AsInt32().NotNullable()
                .WithColumn("hours").AsInt32().NotNullable()
                .WithColumn("minutes").AsInt32().NotNullable()
                .WithColumn("notification").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("email").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("whatsapp").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("reminder_time").AsCustom("TINYINT UNSIGNED").NotNullable()
                .WithColumn("work_permit_uid").AsString(100).NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit Site Categories Table
            Create.Table("work_permit_site_categories")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("category_id").AsInt32().NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit Approvers Table
            Create.Table("work_permit_approvers")
            .WithColumn("id").AsInt32().PrimaryKey().Identity()
            .WithColumn("work_permit_id").AsInt32().NotNullable()
            .WithColumn("acm_role_id").AsInt32().Nullable()
            .WithColumn("user_id").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("work_permit_status_id").AsInt32().Nullable()
            .WithColumn("is_approved").AsBoolean().NotNullable().WithDefaultValue(false)
            .WithColumn("action_date").AsDateTime().Nullable()
            .WithColumn("created_on").AsDateTime().Nullable()
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("created_by").AsInt32().NotNullable()
            .WithColumn("modified_by").AsInt32().NotNullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
            .WithColumn("sequence").AsInt32().NotNullable().WithDefaultValue(0)
            .WithColumn("level_of_approver").AsCustom("ENUM('LevelOne','LevelTwo')").NotNullable().WithDefaultValue("LevelOne");

            // Work Permit Organisation Shifts Table
            Create.Table("work_permit_organisation_shifts")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("shift_name").AsString(100).NotNullable()
                .WithColumn("shift_end_time").AsString(50).NotNullable()
                .WithColumn("shift_start_time_hours").AsInt32().NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().Nullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Work Permit Company Users Table
             Create.Table("work_permit_company_users")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("work_permit_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("company_name").AsString(255).Nullable()
            .WithColumn("user_email").AsString(255).Nullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
            .WithColumn("created_on").AsDateTime().Nullable()
            .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("modified_on").AsDateTime().Nullable()
            .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable();
        }

        /// <summary>
        /// Undoes Up by deleting the module rows first and then dropping the tables. The deletes
        /// match on name, so every row that carries these names is removed, including same-named
        /// rows that did not come from Up. Dropping the tables discards all work permit data stored
        /// in them.
        /// </summary>
        public override void Down()
        {
            // Remove module entries
            Execute.Sql(@"
            DELETE FROM `organisation_modules` 
            WHERE `modules` = 'Work Permit';
        ");

            // Removes both names that Up inserted into acm_modules in one statement; this IN list
            // has to stay in step with the VALUES list in Up.
            Execute.Sql(@"
            DELETE FROM `acm_modules` 
            WHERE `name` IN ('Work Permit', 'app-Work Permit');
        ");

            // Drop tables in reverse order
            Delete.Table("work_permit_company_users");
            // Shift definitions hold a text end time next to an integer start hour, and
            // work_permits.shift_id stores their ids; this migration declares no key between the
            // two, so the drop order here does not matter to the database.
            Delete.Table("work_permit_organisation_shifts");
            // Approver rows are ordered per permit by sequence and split into LevelOne and
            // LevelTwo. They are dropped before the permits they point at through work_permit_id.
            Delete.Table("work_permit_approvers");
            Delete.Table("work_permit_site_categories");
            // Reminder settings are kept per permit and user. The offset is stored as separate
            // days, hours and minutes columns, and each channel has its own flag.
            Delete.Table("work_permit_reminders");
            // Per-user reminder tracking rows that are keyed by reminder_id and work_permit_id.
            Delete.Table("work_permit_reminder_status");
            // Statuses are stored per organisation, and the position column gives their order.
            Delete.Table("work_permit_statuses");
            // History rows point at their subject through entity_id together with entity_type,
            // which defaults to 1, rather than through a work_permit_id column.
            Delete.Table("work_permit_history");
            // The answer and clarified_by columns are nullable, so a clarification row can exist
            // before it is answered.
            Delete.Table("work_permit_clarifications");
            Delete.Table("work_permit_checks");
            // Categories keep their setup in the LONGTEXT configuration column. They are tied to
            // sites through work_permit_site_categories, which is dropped above.
            Delete.Table("work_permit_categories");
            // The main permit table goes last, after the tables that refer to it. Delete.Table
            // issues a plain drop that fails when the table is already gone, so Down expects Up to
            // have completed fully.
            Delete.Table("work_permits");
        }
    }
}
