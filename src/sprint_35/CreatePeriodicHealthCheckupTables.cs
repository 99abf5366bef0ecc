/*
 * Creates two tables for periodic health checkups. user_periodic_health_checkup holds one row per
 * checkup, tied to a user, a process, an optional department, a site and an organisation.
 * health_checkup_setup holds named per-organisation configurations. A checkup row points to a
 * setup through health_checkup_type, whose foreign key is added only after both tables exist. Both
 * tables share the same audit columns and a status byte that defaults to 1. Down drops the checkup
 * table first because it holds the foreign key into the setup table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260114100000)]
    public class CreatePeriodicHealthCheckupTables : Migration
    {
        private const string UserPeriodicHealthCheckupTable = "user_periodic_health_checkup";
        private const string HealthCheckupSetupTable = "health_checkup_setup";

        // Columns
        private const string IntUnsignedType = "INT UNSIGNED";
        /// <summary>
        /// Shared by the status columns of both tables and by their idx_status indexes.
        /// </summary>
        private const string StatusColumn = "status";

        private const int uidStringLength = 50;
        private const int nameStringLength = 255;
        /// <summary>
        /// checkup_data and config are plain LONGTEXT, so the database stores whatever JSON text it
        /// is given without checking it. created_on is filled from the database clock when an
        /// insert omits it, but created_by has no default and must always be supplied.
        /// </summary>
        public override void Up()
        {
            // ============================================================
            // 1. Table: user_periodic_health_checkup
            // ============================================================

            Create.Table(UserPeriodicHealthCheckupTable)
                  // Primary key
                  .WithColumn("id").AsInt32().PrimaryKey().Identity()

                  // UID
                  .WithColumn("uid").AsString(uidStringLength).Nullable()

                  // Users
                  .WithColumn("user_id").AsCustom(IntUnsignedType)
                      .NotNullable().ForeignKey("fk_uphc_user_id", "users", "id")

                  // Process list
                  .WithColumn("process_id").AsInt32()
                      .NotNullable().ForeignKey("fk_uphc_process_id", "process_lists", "id")

                  .WithColumn("department_id").AsCustom(IntUnsignedType).Nullable()
                      .ForeignKey("fk_uphc_department_id", "departments", "id")

                  .WithColumn("site_id").AsCustom(IntUnsignedType)
                      .NotNullable().ForeignKey("fk_uphc_site_id", "incident_locations", "id")

                  .WithColumn("org_id").AsCustom(IntUnsignedType)
                      .NotNullable().ForeignKey("fk_uphc_org_id", "organisations", "id")

                  // Type
                  .WithColumn("health_checkup_type").AsInt32().Nullable()

                  // Checkup data as JSON
                  .WithColumn("checkup_data").AsCustom("LONGTEXT").Nullable()

                  // Audit columns
                  .WithColumn("created_on").AsDateTime().NotNullable()
                      .WithDefault(SystemMethods.CurrentDateTime)

                  .WithColumn("created_by").AsInt32().NotNullable()

                  .WithColumn("modified_on").AsDateTime().Nullable()

                  .WithColumn("modified_by").AsInt32().Nullable()

                  .WithColumn(StatusColumn).AsByte().NotNullable().WithDefaultValue(1);


            // Indexes
            Create.Index("idx_uid")
                  .OnTable(UserPeriodicHealthCheckupTable)
                  .OnColumn("uid");

            // The name idx_status is used again on health_checkup_setup; this works because MySQL
            // index names only have to be unique within one table.
            Create.Index("idx_status")
                  .OnTable(UserPeriodicHealthCheckupTable)
                  .OnColumn(StatusColumn);

            Create.Index("idx_created_on")
                  .OnTable(UserPeriodicHealthCheckupTable)
                  .OnColumn("created_on");

            // ============================================================
            // 2. Table: health_checkup_setup
            // ============================================================

            Create.Table(HealthCheckupSetupTable)
                  .WithColumn("id").AsInt32().PrimaryKey().Identity()

                  .WithColumn("org_id").AsCustom(IntUnsignedType)
                      .NotNullable()
                      .ForeignKey("fk_hcs_org_id", "organisations", "id")

                  .WithColumn("name").AsString(nameStringLength).Nullable()

                  .WithColumn("description").AsCustom("TEXT").Nullable()

                  .WithColumn("config").AsCustom("LONGTEXT").Nullable()

                  .WithColumn("created_on").AsDateTime().NotNullable()
                      .WithDefault(SystemMethods.CurrentDateTime)

                  .WithColumn("created_by").AsInt32().NotNullable()

                  .WithColumn("modified_on").AsDateTime().Nullable()

                  .WithColumn("modified_by").AsInt32().Nullable()

                  .WithColumn(StatusColumn).AsByte().NotNullable().WithDefaultValue(1);


            // Indexes
            Create.Index("idx_status")
                  .OnTable(HealthCheckupSetupTable)
                  .OnColumn(StatusColumn);

            // Created last because health_checkup_setup does not exist yet when the first table is
            // built. health_checkup_type is a nullable INT, like the setup id, so a checkup may
            // have no setup. No delete rule is given, so the database default applies.
            Create.ForeignKey("fk_uphc_health_checkup_type")
                  .FromTable(UserPeriodicHealthCheckupTable).ForeignColumn("health_checkup_type")
                  .ToTable(HealthCheckupSetupTable).PrimaryColumn("id");
        }


        /// <summary>
        /// Each drop is guarded, so Down still succeeds if a table is already gone.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table(UserPeriodicHealthCheckupTable).Exists())
                Delete.Table(UserPeriodicHealthCheckupTable);

            if (Schema.Table(HealthCheckupSetupTable).Exists())
                Delete.Table(HealthCheckupSetupTable);
        }
    }
}
