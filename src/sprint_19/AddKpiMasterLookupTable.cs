/*
 * Adds the lookup table of per-organisation KPI definitions, giving each a description, an
 * optional module and category, a unit and an expected number. Up builds the table, then two
 * foreign keys to organisations and acm_modules, then four single-column indexes. Down drops the
 * indexes by the names Up gave them, then the table. FluentMigrator runs migrations in ascending
 * version order, so this one is applied before the one numbered 250729103912.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    [Migration(250729101912)]
    public class AddKpiMasterLookupTable : Migration
    {
        public override void Up()
        {
            // The AsCustom types such as INT UNSIGNED and ENUM pass to the database as written, so
            // the target engine must accept that syntax. Identity makes id auto-increment. The
            // unit column accepts only 'Number', 'Percentage' or null. An insert that omits status
            // stores 1. An insert that omits created_on or modified_on stores the current time.
            // These defaults apply only on insert.
            Create.Table("user_kpi_master_lookup")
                .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("description").AsString(500).NotNullable()
                .WithColumn("acm_module_id").AsCustom("INT").Nullable()
                .WithColumn("category_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("unit").AsCustom("ENUM('Number','Percentage')").Nullable()
                .WithColumn("expected_number").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // Foreign Key Constraints
            Create.ForeignKey()
                .FromTable("user_kpi_master_lookup").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            // acm_module_id is a signed INT while the other id columns are INT UNSIGNED, so this
            // key is created only if acm_modules.id has a compatible type. Rows with a null
            // acm_module_id skip the check. category_id gets an index below but no foreign key.
            Create.ForeignKey()
                .FromTable("user_kpi_master_lookup").ForeignColumn("acm_module_id")
                .ToTable("acm_modules").PrimaryColumn("id");

            // Indexes
            Create.Index("idx_user_kpi_master_lookup_category_id")
                .OnTable("user_kpi_master_lookup").OnColumn("category_id").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_user_kpi_master_lookup_created_on")
                .OnTable("user_kpi_master_lookup").OnColumn("created_on").Ascending()
                .WithOptions().NonClustered();

            // expected_number is INT UNSIGNED and not null, so every row holds a value from 0 to
            // 4294967295.
            Create.Index("idx_user_kpi_master_lookup_expected_number")
                .OnTable("user_kpi_master_lookup").OnColumn("expected_number").Ascending()
                .WithOptions().NonClustered();

            Create.Index("idx_user_kpi_master_lookup_status")
                .OnTable("user_kpi_master_lookup").OnColumn("status").Ascending()
                .WithOptions().NonClustered();
        }

        public override void Down()
        {
            // These names must match the ones created in Up exactly, or the delete fails. The two
            // foreign keys are not dropped by name here; dropping the table removes them.
            Delete.Index("idx_user_kpi_master_lookup_category_id").OnTable("user_kpi_master_lookup");
            Delete.Index("idx_user_kpi_master_lookup_created_on").OnTable("user_kpi_master_lookup");
            Delete.Index("idx_user_kpi_master_lookup_expected_number").OnTable("user_kpi_master_lookup");
            Delete.Index("idx_user_kpi_master_lookup_status").OnTable("user_kpi_master_lookup");

            Delete.Table("user_kpi_master_lookup");
        }
    }
}
