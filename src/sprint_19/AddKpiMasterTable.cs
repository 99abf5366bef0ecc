/*
 * Adds the user_kpi_master table, which holds per-organisation KPI records identified by a string
 * master_uid with an optional start and end date. Up creates the table, adds a foreign key from
 * organisation_id to organisations.id, and then builds five single-column indexes. Down drops
 * those indexes by the same names and then drops the table. Its version number is higher than the
 * lookup table's, so FluentMigrator applies it after that migration.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250729103912)]
    public class AddKpiMasterTable : Migration
    {
        public override void Up()
        {
            // master_uid holds up to 50 characters and must not be null. start_date and end_date
            // may each be null, and no constraint makes start_date come before end_date. status
            // defaults to 1. created_on and modified_on default to the time of insert.
            Create.Table("user_kpi_master")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("master_uid").AsString(50).NotNullable()
                .WithColumn("start_date").AsDateTime().Nullable()
                .WithColumn("end_date").AsDateTime().Nullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Foreign Key Constraint
            Create.ForeignKey()
                .FromTable("user_kpi_master").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // Indexes
            Create.Index("idx_user_kpi_master_master_uid")
                .OnTable("user_kpi_master").OnColumn("master_uid").Ascending()
                .WithOptions().NonClustered();

            // The index on master_uid is not unique, so two rows can share the same master_uid.
            // Each index covers one column only, so a filter on two columns, such as status and
            // start_date, can use at most one of them.
            Create.Index("idx_user_kpi_master_status")
                .OnTable("user_kpi_master").OnColumn("status").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_user_kpi_master_start_date")
                .OnTable("user_kpi_master").OnColumn("start_date").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_user_kpi_master_end_date")
                .OnTable("user_kpi_master").OnColumn("end_date").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_user_kpi_master_created_on")
                .OnTable("user_kpi_master").OnColumn("created_on").Ascending()
                .WithOptions().NonClustered();
        }

        public override void Down()
        {
            // Each name must match its Create.Index in Up. Dropping the table afterwards also
            // removes the organisation foreign key, so the key is not deleted separately.
            Delete.Index("idx_user_kpi_master_master_uid").OnTable("user_kpi_master");
            Delete.Index("idx_user_kpi_master_status").OnTable("user_kpi_master");
            Delete.Index("idx_user_kpi_master_start_date").OnTable("user_kpi_master");
            Delete.Index("idx_user_kpi_master_end_date").OnTable("user_kpi_master");
            Delete.Index("idx_user_kpi_master_created_on").OnTable("user_kpi_master");

            Delete.Table("user_kpi_master");
        }
    }
}
