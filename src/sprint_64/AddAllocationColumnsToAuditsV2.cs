/*
 * Adds three allocation settings columns to audits_v2: a non-null boolean that defaults to false,
 * and two nullable strings of up to 500 characters. Each add and each drop first checks whether
 * the column exists. Up or Down can therefore run again on a partly migrated schema and skip what
 * is already done instead of failing.
 */
using Newtonsoft.Json;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261113100000)]
    public class AddAllocationColumnsToAuditsV2 : Migration
    {
        private const string Table = "audits_v2";
        /// <summary>
        /// Maximum length shared by both list-style string columns.
        /// </summary>
        private const int IdListLength = 500;

        public override void Up()
        {
            if (!Schema.Table(Table).Column("allocation_one_audit_per_day").Exists())
            {
                Alter.Table(Table)
                    .AddColumn("allocation_one_audit_per_day")
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false);
            }

            if (!Schema.Table(Table).Column("allocation_booked_state_ids").Exists())
            {
                Alter.Table(Table)
                    .AddColumn("allocation_booked_state_ids")
                    .AsString(IdListLength)
                    .Nullable();
            }

            if (!Schema.Table(Table).Column("allocation_availability_checks").Exists())
            {
                Alter.Table(Table)
                    .AddColumn("allocation_availability_checks")
                    .AsString(IdListLength)
                    .Nullable();
            }
        }

        public override void Down()
        {
            // Drops in the reverse order of Up, each one guarded by DropColumnIfExists.
            DropColumnIfExists("allocation_availability_checks");
            DropColumnIfExists("allocation_booked_state_ids");
            DropColumnIfExists("allocation_one_audit_per_day");
        }

        private void DropColumnIfExists(string column)
        {
            if (Schema.Table(Table).Column(column).Exists())
            {
                Delete.Column(column).FromTable(Table);
            }
        }
    }
}
