/*
 * Renames the r4-prefixed columns in reports_v2 and report_checks_v2 to reports_v2-prefixed names
 * using FluentMigrator's Rename.Column, and reverses that on rollback. Each rename is guarded by
 * table and column existence checks, so a step is skipped when the old name is absent.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_53
{
    [Migration(260805190000)]
    public class RenameR4ColumnsToReportsV2 : Migration
    {
        /// <summary>
        /// Its version number is higher than RenameR4ToReportsV2's, so FluentMigrator applies it
        /// afterwards. If that migration has already renamed the columns, every check here is false
        /// and Up changes nothing.
        /// </summary>
        public override void Up()
        {
            if (Schema.Table("reports_v2").Exists())
            {
                if (Schema.Table("reports_v2").Column("r4_state").Exists())
                {
                    Rename.Column("r4_state").OnTable("reports_v2").To("reports_v2_state");
                }

                if (Schema.Table("reports_v2").Column("r4_state_type_id").Exists())
                {
                    Rename.Column("r4_state_type_id").OnTable("reports_v2").To("reports_v2_state_type_id");
                }
            }

            // && skips the column check when the table itself is absent.
            if (Schema.Table("report_checks_v2").Exists() &&
                Schema.Table("report_checks_v2").Column("r4_id").Exists())
            {
                Rename.Column("r4_id").OnTable("report_checks_v2").To("reports_v2_id");
            }
        }

        /// <summary>
        /// Each guard tests the new name, so columns that already carry their r4 names are left
        /// alone.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table("reports_v2").Exists())
            {
                if (Schema.Table("reports_v2").Column("reports_v2_state").Exists())
                {
                    Rename.Column("reports_v2_state").OnTable("reports_v2").To("r4_state");
                }

                if (Schema.Table("reports_v2").Column("reports_v2_state_type_id").Exists())
                {
                    Rename.Column("reports_v2_state_type_id").OnTable("reports_v2").To("r4_state_type_id");
                }
            }

            if (Schema.Table("report_checks_v2").Exists() &&
                Schema.Table("report_checks_v2").Column("reports_v2_id").Exists())
            {
                Rename.Column("reports_v2_id").OnTable("report_checks_v2").To("r4_id");
            }
        }
    }
}
