/*
 * Adds foreign keys that tie each v2 quality check row and each v2 environment check row to its
 * parent record's id. Down drops both keys by the same names.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260807120000)]
    public class AddFkToQmAndEmChecksV2Tables : Migration
    {
        public override void Up()
        {
            // Creating this key fails if any existing quality_management_id has no matching id in
            // quality_management_v2, or if the column types are incompatible. The same holds for
            // the environment key below.
            Create.ForeignKey("fk_qm_checks_v2_qm_id")
                .FromTable("quality_management_checks_v2")
                .ForeignColumn("quality_management_id")
                .ToTable("quality_management_v2")
                .PrimaryColumn("id");

            Create.ForeignKey("fk_em_checks_v2_em_id")
                .FromTable("environment_management_checks_v2")
                .ForeignColumn("environment_management_id")
                .ToTable("environment_management_v2")
                .PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_qm_checks_v2_qm_id")
                .OnTable("quality_management_checks_v2");
            Delete.ForeignKey("fk_em_checks_v2_em_id")
                .OnTable("environment_management_checks_v2");
        }
    }
}
