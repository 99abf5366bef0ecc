/*
 * Schema migrations for a MySQL database. The FluentMigrator runner applies each class through Up
 * and reverts it through Down, and records the version in the Migration attribute once a class has
 * run. Most changes are raw SQL passed to Execute.Sql, while the new tables are built with the
 * fluent builder, which emits the DDL itself. The two attachments.entity_type changes restate the
 * entire ENUM list, so each statement fully defines the column, and any value left out of a list
 * is no longer allowed. Down methods restore structure only: dropped columns lose their data and
 * recreated tables come back empty.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    /// <summary>
    /// The number is the migration's version, which the runner uses to track whether the migration
    /// has run. TransactionBehavior.Default runs Up or Down inside the runner's transaction, but
    /// MySQL commits implicitly on ALTER, CREATE and DROP TABLE, so a failure part way through does
    /// not undo earlier statements.
    /// </summary>
    [Migration(250810141525, TransactionBehavior.Default)]
    public class AddAttendanceSheetToCourseBatches : Migration
    {
        /// <summary>
        /// Existing batches get NULL in the new column, so no backfill is needed before the
        /// application starts writing sheet paths.
        /// </summary>
        public override void Up()
        {
            // VARCHAR(512) caps a stored path at 512 characters. Depending on the server's SQL
            // mode, longer values are rejected or truncated.
            Execute.Sql(@"
                        ALTER TABLE course_batches
                        ADD COLUMN attendance_sheet_path VARCHAR(512) NULL;
                    ");

            // The ENUM is restated in full with BatchAttendance appended last. Any value missing
            // from this list becomes invalid for rows that still hold it, so the list must carry
            // every value the column allowed before.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE attachments
                MODIFY COLUMN entity_type ENUM(
                    'Incidents',
                    'Divisions',
                    'Organisations',
                    'IncidentHistory',
                    'Assets',
                    'Notifications',
                    'IncidentLocations',
                    'AssetAssociatedDocuments',
                    'SitesAssociatedDocuments',
                    'UserAssociatedDocuments',
                    'Contractors',
                    'ContractorAssociatedAttachments',
                    'InspectionTypeAssociatedDocuments',
                    'Tasks',
                    'TaskHistory',
                    'Inspections',
                    'InspectionHistory',
                    'TaskCategoryAssociatedDocuments',
                    'RiskAssessments',
                    'RiskAssessmentHistory',
                    'MocHistory',
                    'AuditHistory',
                    'Investigation',
                    'IncidentManagementIncident',
                    'IncidentManagementIncidentHistory',
                    'InvestigationHistory',
                    'BatchAttendance'
                ) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }

        /// <summary>
        /// Reverses Up in the same order: the column and every stored path are dropped first, then
        /// BatchAttendance is removed from the ENUM.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE course_batches
                DROP COLUMN attendance_sheet_path;
            ");

            // Rows whose entity_type is still BatchAttendance must be deleted or changed before
            // this runs. Under strict SQL mode the ALTER fails on them; otherwise MySQL stores the
            // empty-string error value in their place.
            Execute.Sql(@"
                SET SQL_SAFE_UPDATES = 0;

                ALTER TABLE attachments
                MODIFY COLUMN entity_type ENUM(
                    'Incidents',
                    'Divisions',
                    'Organisations',
                    'IncidentHistory',
                    'Assets',
                    'Notifications',
                    'IncidentLocations',
                    'AssetAssociatedDocuments',
                    'SitesAssociatedDocuments',
                    'UserAssociatedDocuments',
                    'Contractors',
                    'ContractorAssociatedAttachments',
                    'InspectionTypeAssociatedDocuments',
                    'Tasks',
                    'TaskHistory',
                    'Inspections',
                    'InspectionHistory',
                    'TaskCategoryAssociatedDocuments',
                    'RiskAssessments',
                    'RiskAssessmentHistory',
                    'MocHistory',
                    'AuditHistory',
                    'Investigation',
                    'IncidentManagementIncident',
                    'IncidentManagementIncidentHistory',
                    'InvestigationHistory'
                ) NOT NULL;

                SET SQL_SAFE_UPDATES = 1;
            ");
        }
    }


    [Migration(250810231505, TransactionBehavior.Default)]
    public class MakeCoursesDescriptionNullable : Migration
    {
        /// <summary>
        /// MODIFY must restate the full column type, so VARCHAR(1000) is repeated to keep the
        /// length unchanged and alter only nullability.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE courses
                MODIFY description VARCHAR(1000) NULL;
            ");
        }

        /// <summary>
        /// Any course with a NULL description blocks this under strict mode; in non-strict mode
        /// MySQL turns those NULLs into empty strings. Fill or clear them first.
        /// </summary>
        public override void Down()
        {
            Execute.Sql(@"
                ALTER TABLE courses
                MODIFY description VARCHAR(1000) NOT NULL;
            ");
        }
    }

    [Migration(250811175015, TransactionBehavior.Default)]
        public class AddUserKpiRatingTable : Migration
        {
            /// <summary>
            /// The table links a user, a KPI master row and an organisation with an optional score.
            /// It has no unique key beyond id, so several rows for the same user and KPI are
            /// accepted.
            /// </summary>
            public override void Up()
            {
                // rating DECIMAL(5,2) allows three integer digits and two decimals, so 87.5 is
                // stored as 87.50 and 1000 is out of range. modified_on gets the current time only
                // on insert, because it has no ON UPDATE clause, so code that edits a row must set
                // it.
                Create.Table("user_kpi_rating")
                    .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                    .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                    .WithColumn("user_id").AsCustom("INT UNSIGNED").NotNullable()
                    .WithColumn("user_kpi_master_id").AsCustom("INT UNSIGNED").NotNullable()
                    .WithColumn("rating").AsDecimal(5, 2).Nullable()
                    .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                    .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                    .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                    .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                    .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

                // Foreign keys
                Create.ForeignKey()
                    .FromTable("user_kpi_rating").ForeignColumn("organisation_id")
                    .ToTable("organisations").PrimaryColumn("id");

                // These foreign keys are unnamed, so FluentMigrator generates their names. A
                // rating can only reference existing rows, and a referenced organisation, KPI
                // master or user cannot be deleted while ratings point to it.
                Create.ForeignKey()
                    .FromTable("user_kpi_rating").ForeignColumn("user_kpi_master_id")
                    .ToTable("user_kpi_master").PrimaryColumn("id");

                Create.ForeignKey()
                    .FromTable("user_kpi_rating").ForeignColumn("user_id")
                    .ToTable("users").PrimaryColumn("id");
            }

            public override void Down()
            {
                // Dropping the table removes its foreign keys with it, so no separate
                // Delete.ForeignKey calls are needed.
                Delete.Table("user_kpi_rating");
            }
    }


    [Migration(250811191217, TransactionBehavior.Default)]
        public class DropInvestigationActionTablesAndFKs : Migration
        {
            /// <summary>
            /// Up assumes all three tables and all nine named constraints exist. ALTER TABLE ...
            /// DROP FOREIGN KEY has no IF EXISTS guard and fails on a missing constraint, even
            /// though the DROP TABLE lines tolerate a missing table.
            /// </summary>
            public override void Up()
            {
                // For each table, its three constraints are dropped before the table itself. All
                // rows are discarded without a copy, so Down cannot bring the data back.
                Execute.Sql(@"
                -- Preventive actions
                ALTER TABLE `incident_management_investigation_preventive_actions` DROP FOREIGN KEY `fk_created_by_user_preventive`;
                ALTER TABLE `incident_management_investigation_preventive_actions` DROP FOREIGN KEY `fk_modified_by_user_preventive`;
                ALTER TABLE `incident_management_investigation_preventive_actions` DROP FOREIGN KEY `fk_preventive_actions_task`;
                DROP TABLE IF EXISTS `incident_management_investigation_preventive_actions`;

                -- Horizontal (different site)
                ALTER TABLE `incident_investigation_horizontal_different_site_actions` DROP FOREIGN KEY `fk_created_by_user_diff_site`;
                ALTER TABLE `incident_investigation_horizontal_different_site_actions` DROP FOREIGN KEY `fk_modified_by_user_diff_site`;
                ALTER TABLE `incident_investigation_horizontal_different_site_actions` DROP FOREIGN KEY `fk_different_site_actions_task`;
                DROP TABLE IF EXISTS `incident_investigation_horizontal_different_site_actions`;

                -- Horizontal (same site)
                ALTER TABLE `incident_investigation_horizontal_same_site_actions` DROP FOREIGN KEY `fk_created_by_user_same_site`;
                ALTER TABLE `incident_investigation_horizontal_same_site_actions` DROP FOREIGN KEY `fk_modified_by_user_same_site`;
                ALTER TABLE `incident_investigation_horizontal_same_site_actions` DROP FOREIGN KEY `fk_same_site_actions_task`;
                DROP TABLE IF EXISTS `incident_investigation_horizontal_same_site_actions`;
            ");
            }
            /// <summary>
            /// Recreates the three tables empty, with the same columns, index names and constraint
            /// names that Up drops, so a later rerun of Up finds every name it expects.
            /// </summary>
            public override void Down()
            {
                // created_by and modified_by are int(10) unsigned because a MySQL foreign key
                // requires the same type and signedness as users.id. investigation_id and
                // assigned_to have no constraint. status is unsigned tinyint in the first two
                // tables but signed tinyint(4) in the same-site table.
                Execute.Sql(@"
                -- Recreate: incident_management_investigation_preventive_actions
                CREATE TABLE `incident_management_investigation_preventive_actions` (
                  `id` int(11) NOT NULL AUTO_INCREMENT,
                  `investigation_id` int(11) NOT NULL,
                  `task_id` int(11) NOT NULL,
                  `assigned_to` int(11) NOT NULL,
                  `created_by` int(10) unsigned NOT NULL,
                  `created_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
                  `modified_by` int(10) unsigned NOT NULL,
                  `modified_on` datetime DEFAULT NULL,
                  `status` tinyint(3) unsigned NOT NULL,
                  PRIMARY KEY (`id`),
                  KEY `fk_created_by_user_preventive` (`created_by`),
                  KEY `fk_modified_by_user_preventive` (`modified_by`),
                  KEY `fk_preventive_actions_task` (`task_id`),
                  CONSTRAINT `fk_created_by_user_preventive` FOREIGN KEY (`created_by`) REFERENCES `users` (`id`),
                  CONSTRAINT `fk_modified_by_user_preventive` FOREIGN KEY (`modified_by`) REFERENCES `users` (`id`),
                  CONSTRAINT `fk_preventive_actions_task` FOREIGN KEY (`task_id`) REFERENCES `tasks` (`id`)
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;

                -- Recreate: incident_investigation_horizontal_different_site_actions
                CREATE TABLE `incident_investigation_horizontal_different_site_actions` (
                  `id` int(11) NOT NULL AUTO_INCREMENT,
                  `investigation_id` int(11) NOT NULL,
                  `task_id` int(11) NOT NULL,
                  `created_by` int(10) unsigned NOT NULL,
                  `created_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
                  `modified_by` int(10) unsigned NOT NULL,
                  `modified_on` datetime DEFAULT NULL,
                  `status` tinyint(3) unsigned NOT NULL,
                  PRIMARY KEY (`id`),
                  KEY `fk_created_by_user_diff_site` (`created_by`),
                  KEY `fk_modified_by_user_diff_site` (`modified_by`),
                  KEY `fk_different_site_actions_task` (`task_id`),
                  CONSTRAINT `fk_created_by_user_diff_site` FOREIGN KEY (`created_by`) REFERENCES `users` (`id`),
                  CONSTRAINT `fk_different_site_actions_task` FOREIGN KEY (`task_id`) REFERENCES `tasks` (`id`),
                  CONSTRAINT `fk_modified_by_user_diff_site` FOREIGN KEY (`modified_by`) REFERENCES `users` (`id`)
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;

                -- Recreate: incident_investigation_horizontal_same_site_actions
                CREATE TABLE `incident_investigation_horizontal_same_site_actions` (
                  `id` int(11) NOT NULL AUTO_INCREMENT,
                  `investigation_id` int(11) NOT NULL,
                  `task_id` int(11) NOT NULL,
                  `created_by` int(10) unsigned NOT NULL,
                  `created_on` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
                  `modified_by` int(10) unsigned NOT NULL,
                  `modified_on` datetime DEFAULT NULL,
                  `status` tinyint(4) NOT NULL,
                  PRIMARY KEY (`id`),
                  KEY `fk_created_by_user_same_site` (`created_by`),
                  KEY `fk_modified_by_user_same_site` (`modified_by`),
                  KEY `fk_same_site_actions_task` (`task_id`),
                  CONSTRAINT `fk_created_by_user_same_site` FOREIGN KEY (`created_by`) REFERENCES `users` (`id`),
                  CONSTRAINT `fk_modified_by_user_same_site` FOREIGN KEY (`modified_by`) REFERENCES `users` (`id`),
                  CONSTRAINT `fk_same_site_actions_task` FOREIGN KEY (`task_id`) REFERENCES `tasks` (`id`)
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
            }
        }

    [Migration(250812111000, TransactionBehavior.Default)]
    public class AddSiteHistoryTable : Migration
    {
        /// <summary>
        /// entity_id points at incident_locations rows, and entity_type allows only 'Site', so
        /// every history row is typed as a site entry.
        /// </summary>
        public override void Up()
        {
            // entity_id is nullable, so a history row may exist with no site. modified_on is given
            // as raw SQL with ON UPDATE CURRENT_TIMESTAMP, so MySQL refreshes it on every row
            // update, unlike created_on, which is set only on insert.
            Create.Table("sites_history")
                .WithColumn("id")
                    .AsInt32()
                    .NotNullable()
                    .PrimaryKey()
                    .Identity()

                .WithColumn("entity_id")
                    .AsCustom("INT UNSIGNED")
                    .Nullable()

                .WithColumn("entity_type")
                    .AsCustom("ENUM('Site')")
                    .NotNullable()

                .WithColumn("comments")
                    .AsCustom("TEXT")
                    .Nullable()

                .WithColumn("created_on")
                    .AsDateTime()
                    .WithDefault(SystemMethods.CurrentDateTime)

                .WithColumn("modified_on")
                    .AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")

                .WithColumn("created_by")
                    .AsCustom("INT UNSIGNED")
                    .Nullable()

                .WithColumn("modified_by")
                    .AsCustom("INT UNSIGNED")
                    .Nullable()

                .WithColumn("status")
                    .AsByte()
                    .NotNullable()
                    .WithDefaultValue(1);

            // Indexes
            Create.Index()
                .OnTable("sites_history")
                .OnColumn("entity_id");

            // These explicit indexes also back the foreign keys created below. Without them, MySQL
            // would create its own index for each foreign key column.
            Create.Index()
                .OnTable("sites_history")
                .OnColumn("created_by");

            Create.Index()
                .OnTable("sites_history")
                .OnColumn("modified_by");

            // Foreign Keys
            Create.ForeignKey()
                .FromTable("sites_history")
                .ForeignColumn("entity_id")
                .ToTable("incident_locations")
                .PrimaryColumn("id");

            // created_by and modified_by must hold existing user ids or NULL, and a user cannot be
            // deleted while history rows reference them.
            Create.ForeignKey()
                .FromTable("sites_history")
                .ForeignColumn("created_by")
                .ToTable("users")
                .PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("sites_history")
                .ForeignColumn("modified_by")
                .ToTable("users")
                .PrimaryColumn("id");
        }

        /// <summary>
        /// Foreign keys are removed before the indexes because MySQL refuses to drop an index that
        /// a foreign key still relies on. The unnamed Delete.ForeignKey calls resolve to the same
        /// generated names that Up produced.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey()
                .FromTable("sites_history")
                .ForeignColumn("entity_id")
                .ToTable("incident_locations")
                .PrimaryColumn("id");

            Delete.ForeignKey()
                .FromTable("sites_history")
                .ForeignColumn("created_by")
                .ToTable("users")
                .PrimaryColumn("id");

            Delete.ForeignKey()
                .FromTable("sites_history")
                .ForeignColumn("modified_by")
                .ToTable("users")
                .PrimaryColumn("id");

            // Indexes are located by table and column, relying on FluentMigrator generating the
            // same index names here as in Up.
            Delete.Index()
                .OnTable("sites_history")
                .OnColumn("entity_id");

            Delete.Index()
                .OnTable("sites_history")
                .OnColumn("created_by");

            Delete.Index()
                .OnTable("sites_history")
                .OnColumn("modified_by");

            // The table is dropped last, after its keys and indexes, and all history rows are lost
            // with it.
            Delete.Table("sites_history");
        }
    }

    [Migration(2508123505, TransactionBehavior.Default)]
    public class AddAttachmentsEntityTypeForTempTasks : Migration
    {
        /// <summary>
        /// Appends TempTasks to the ENUM. The list must include every value the current definition
        /// allows, BatchAttendance included, or rows holding an omitted value become invalid.
        /// CHANGE COLUMN with identical old and new names behaves like MODIFY.
        /// </summary>
        public override void Up()
        {
            Execute.Sql(@"
                ALTER TABLE `attachments` 
                CHANGE COLUMN `entity_type` `entity_type` ENUM('Incidents', 'Divisions', 'Organisations', 'IncidentHistory', 'Assets', 'Notifications', 'IncidentLocations', 'AssetAssociatedDocuments', 'SitesAssociatedDocuments', 'UserAssociatedDocuments', 'Contractors', 'ContractorAssociatedAttachments', 'InspectionTypeAssociatedDocuments', 'Tasks', 'TaskHistory', 'Inspections', 'InspectionHistory', 'TaskCategoryAssociatedDocuments', 'RiskAssessments', 'RiskAssessmentHistory', 'MocHistory', 'AuditHistory', 'Investigation', 'IncidentManagementIncident', 'IncidentManagementIncidentHistory', 'InvestigationHistory', 'BatchAttendance', 'TempTasks') NOT NULL ;
            ");
        }

        public override void Down()
        {
            // Attachments whose entity_type is still TempTasks must be removed or reassigned
            // first. Otherwise strict mode rejects the ALTER, and non-strict mode replaces their
            // value with the empty-string error value.
            Execute.Sql(@"
                ALTER TABLE `attachments` 
                CHANGE COLUMN `entity_type` `entity_type` ENUM('Incidents', 'Divisions', 'Organisations', 'IncidentHistory', 'Assets', 'Notifications', 'IncidentLocations', 'AssetAssociatedDocuments', 'SitesAssociatedDocuments', 'UserAssociatedDocuments', 'Contractors', 'ContractorAssociatedAttachments', 'InspectionTypeAssociatedDocuments', 'Tasks', 'TaskHistory', 'Inspections', 'InspectionHistory', 'TaskCategoryAssociatedDocuments', 'RiskAssessments', 'RiskAssessmentHistory', 'MocHistory', 'AuditHistory', 'Investigation', 'IncidentManagementIncident', 'IncidentManagementIncidentHistory', 'InvestigationHistory', 'BatchAttendance') NOT NULL ;
             ");
        }
    }



}
