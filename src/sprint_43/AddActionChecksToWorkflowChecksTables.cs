/*
 * Adds a nullable LONGTEXT column named action_checks to fourteen existing checks tables, one
 * Alter.Table call per table. Down removes the column from the same fourteen tables in reverse
 * order. The column has no default, so existing rows read NULL after Up.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version, and the version must
    /// stay unique among all migrations in the assembly.
    /// </summary>
    [Migration(260519130000)]
    public class AddActionChecksToWorkflowChecksTables : Migration
    {
        /// <summary>
        /// None of the AddColumn calls checks whether the column already exists, so if a table
        /// already has action_checks the database rejects that ALTER and the migration fails at
        /// that table.
        /// </summary>
        public override void Up()
        {
            // AsCustom passes LONGTEXT to the database as written instead of mapping a portable
            // type. Nullable lets the column be added to tables that already hold rows without
            // supplying a value.
            Alter.Table("work_permit_checks_v2")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("inspection_checks_v2")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("audit_checks_v2")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("health_checks_v2")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("hira_checks_v2")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("safety_kaizen_v2_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("pmc_checks_v2")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("breakdown_maintenance_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("preventive_maintenance_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("pre_startup_safety_review_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("fir_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("investigation_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("safety_alert_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();

            Alter.Table("action_tracker_checks")
                .AddColumn("action_checks")
                .AsCustom("LONGTEXT")
                .Nullable();
        }

        /// <summary>
        /// Dropping the column discards any action_checks text written since Up, and re-applying Up
        /// brings the column back empty.
        /// </summary>
        public override void Down()
        {
            // Tables are handled in the reverse of the order Up added them, so a failure partway
            // leaves the columns that Up added first in place.
            Delete.Column("action_checks").FromTable("action_tracker_checks");
            Delete.Column("action_checks").FromTable("safety_alert_checks");
            Delete.Column("action_checks").FromTable("investigation_checks");
            Delete.Column("action_checks").FromTable("fir_checks");
            Delete.Column("action_checks").FromTable("pre_startup_safety_review_checks");
            Delete.Column("action_checks").FromTable("preventive_maintenance_checks");
            Delete.Column("action_checks").FromTable("breakdown_maintenance_checks");
            Delete.Column("action_checks").FromTable("pmc_checks_v2");
            Delete.Column("action_checks").FromTable("safety_kaizen_v2_checks");
            Delete.Column("action_checks").FromTable("hira_checks_v2");
            Delete.Column("action_checks").FromTable("health_checks_v2");
            Delete.Column("action_checks").FromTable("audit_checks_v2");
            Delete.Column("action_checks").FromTable("inspection_checks_v2");
            Delete.Column("action_checks").FromTable("work_permit_checks_v2");
        }
    }
}
