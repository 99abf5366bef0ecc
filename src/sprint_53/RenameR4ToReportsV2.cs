/*
 * Renames the r4 tables to reports_v2 and report_checks_v2, renames their r4-prefixed columns, and
 * renames the matching acm_modules rows; Down undoes the same steps in reverse order. Table and
 * column steps are raw MySQL statements guarded by schema existence checks. The module updates run
 * unconditionally and change no rows when the old names are absent.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    [Migration(260804170800)]
    public class RenameR4ToReportsV2 : Migration
    {
        /// <summary>
        /// Tables are renamed before their columns, because the column statements refer to them by
        /// the new table names.
        /// </summary>
        public override void Up()
        {
            // Rename table
            if (Schema.Table("r4").Exists())
            {
                // The Schema checks query the database while Up is building its statements, before
                // any queued SQL runs. At the column checks below, the table may therefore still
                // be named r4, so each check looks under both the new and the old table name.
                Execute.Sql("RENAME TABLE r4 TO reports_v2;");
            }

            // Rename checks table
            if (Schema.Table("r4_checks").Exists())
            {
                Execute.Sql("RENAME TABLE r4_checks TO report_checks_v2;");
            }

            // Rename columns in reports_v2
            if (Schema.Table("reports_v2").Column("r4_state").Exists() || Schema.Table("r4").Column("r4_state").Exists())
            {
                // CHANGE COLUMN restates the full column definition, so the type and NOT NULL
                // written here become the column's definition; they must match the existing
                // column, or the rename also alters it.
                Execute.Sql("ALTER TABLE reports_v2 CHANGE COLUMN r4_state reports_v2_state VARCHAR(500) NOT NULL;");
            }

            if (Schema.Table("reports_v2").Column("r4_state_type_id").Exists() || Schema.Table("r4").Column("r4_state_type_id").Exists())
            {
                // Also a full redefinition, here as INT UNSIGNED NOT NULL.
                Execute.Sql("ALTER TABLE reports_v2 CHANGE COLUMN r4_state_type_id reports_v2_state_type_id INT UNSIGNED NOT NULL;");
            }

            // Rename columns in report_checks_v2
            if (Schema.Table("report_checks_v2").Column("r4_id").Exists() || Schema.Table("r4_checks").Column("r4_id").Exists())
            {
                // Also a full redefinition, here as INT NOT NULL.
                Execute.Sql("ALTER TABLE report_checks_v2 CHANGE COLUMN r4_id reports_v2_id INT NOT NULL;");
            }

            // Rename modules
            Execute.Sql("UPDATE acm_modules SET name = 'Reports V2', description = 'Reports V2 Module' WHERE name = 'r4';");
            // Both updates match exact names only, so a second run of Up changes no rows.
            Execute.Sql("UPDATE acm_modules SET name = 'app-reportsV2', description = 'App Reports V2 Module' WHERE name = 'app-r4';");
        }

        /// <summary>
        /// Columns are reverted before tables because those ALTER statements name reports_v2 and
        /// report_checks_v2, which exist only until the table renames run.
        /// </summary>
        public override void Down()
        {
            // Revert modules
            Execute.Sql("UPDATE acm_modules SET name = 'r4', description = 'r4 Module' WHERE name = 'Reports V2';");
            // These updates match exact names, so any acm_modules row named 'Reports V2' or
            // 'app-reportsV2' is reverted, and its description is overwritten with fixed text.
            Execute.Sql("UPDATE acm_modules SET name = 'app-r4', description = 'App r4 Module' WHERE name = 'app-reportsV2';");

            // Revert columns in report_checks_v2
            if (Schema.Table("report_checks_v2").Column("reports_v2_id").Exists())
            {
                Execute.Sql("ALTER TABLE report_checks_v2 CHANGE COLUMN reports_v2_id r4_id INT NOT NULL;");
            }

            // Revert columns in reports_v2
            if (Schema.Table("reports_v2").Column("reports_v2_state_type_id").Exists())
            {
                Execute.Sql("ALTER TABLE reports_v2 CHANGE COLUMN reports_v2_state_type_id r4_state_type_id INT UNSIGNED NOT NULL;");
            }

            if (Schema.Table("reports_v2").Column("reports_v2_state").Exists())
            {
                Execute.Sql("ALTER TABLE reports_v2 CHANGE COLUMN reports_v2_state r4_state VARCHAR(500) NOT NULL;");
            }

            // Revert checks table
            if (Schema.Table("report_checks_v2").Exists())
            {
                // These existence checks run while Down is being built, when the tables still
                // carry their v2 names.
                Execute.Sql("RENAME TABLE report_checks_v2 TO r4_checks;");
            }

            // Revert table
            if (Schema.Table("reports_v2").Exists())
            {
                Execute.Sql("RENAME TABLE reports_v2 TO r4;");
            }
        }
    }
}
